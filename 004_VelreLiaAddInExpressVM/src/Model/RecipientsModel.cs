/*
 * A recipient address with an external flag, compared by value. Two instances are equal when their
 * addresses match by ordinal, case-sensitive string equality and their flags also match.
 */
using System;

namespace VelreLia.AddIn.Express.VM.Model
{
    public class RecipientsModel : IEquatable<RecipientsModel>
    {
        public RecipientsModel(String address)
        {
            Address = address;

        }

        public string Address { get; set; }

        public bool IsExternal { get; set; }

        /// <summary>
        /// The reference check is only a shortcut. The address is compared first, and the flag is
        /// checked only when the addresses agree.
        /// </summary>
        public bool Equals(RecipientsModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (Address.Equals(other.Address))
            {
                return IsExternal.Equals(other.IsExternal);
            }

            return false;
        }

        /// <summary>
        /// XORs the address hash (0 for a null address) with the flag's hash, so instances that
        /// Equals treats as equal get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var result = Address?.GetHashCode() ?? 0;
            var other = IsExternal.GetHashCode();
            return result ^ other;
        }
    }
}
