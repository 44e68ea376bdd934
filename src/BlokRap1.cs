namespace LorleTix
{
    /// <summary>
    /// Blok pierwszy zależny od konkretnego parametru linii; w przypadku jego braku, wykonuje się blok drugi
    /// </summary>
    class BlokRap1 : BlokRap
    {
        /// <summary>
        /// This class adds no behaviour of its own beyond BlokRap.
        /// </summary>
        public BlokRap1(BlokRap owner, string znacznik) : base(owner, znacznik)
        {
        }
    }
}
