#!/bin/bash
# Stand-in for the Windows desktop with a printer that LorleTix expects: Mono with WinForms, a
# display (Xvfb :99), a default printer (the CUPS queue PDF, cups-pdf: jobs land in ~/PDF) and a
# second one (PDF2), the Polish locale, and .pdf registered in Mono's registry to stubs/acrord
# (the Adobe Reader stand-in). Safe to run twice.
set -e
here=$(cd "$(dirname "$0")" && pwd)

pakiety="mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb cups printer-driver-cups-pdf
  locales xdg-utils mupdf imagemagick poppler-utils"
brak=$(for p in $pakiety; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$brak" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $brak >/dev/null
fi

if ! locale -a | grep -qi '^pl_PL.utf8$'; then
  sed -i 's/^# *\(pl_PL.UTF-8 UTF-8\)/\1/' /etc/locale.gen
  grep -q '^pl_PL.UTF-8 UTF-8' /etc/locale.gen || echo 'pl_PL.UTF-8 UTF-8' >> /etc/locale.gen
  locale-gen >/dev/null
fi

if ! pgrep -x Xvfb >/dev/null; then
  (Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &)
  for i in $(seq 50); do [ -e /tmp/.X11-unix/X99 ] && break; sleep 0.1; done
fi

dziala() { LC_ALL=C lpstat -r 2>/dev/null | grep -qx 'scheduler is running'; }
if ! dziala; then
  /usr/sbin/cupsd
  for i in $(seq 50); do dziala && break; sleep 0.1; done
fi
# PDF is the default printer; PDF2, the same, is a second one to pick by name
for q in PDF PDF2; do
  lpstat -p $q >/dev/null 2>&1 || lpadmin -p $q -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E 2>/dev/null
done
lpadmin -d PDF

# Mono keeps HKEY_CLASSES_ROOT in files, its key names in lower case
rej=/etc/mono/registry/ClassesRoot
mkdir -p "$rej/.pdf" "$rej/acroexch.document/shell/open/command"
echo '<values><value name="" type="string">AcroExch.Document</value></values>' > "$rej/.pdf/values.xml"
echo "<values><value name=\"\" type=\"string\">\"$here/acrord\" \"%1\"</value></values>" \
  > "$rej/acroexch.document/shell/open/command/values.xml"
