using System;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// A media object id given by its string; two ids with the same string are equal.
    /// </summary>
    public class MediaObjectId : IMediaObjectId
    {
        private readonly string id;

        public MediaObjectId(string id)
        {
            if (id == null)
                throw new ArgumentNullException("id");

            this.id = id;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison of the ids; null or any object that is not a
        /// MediaObjectId is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MediaObjectId;
            return other != null && other.id == this.id;
        }

        public override int GetHashCode()
        {
            // id is never null, because the constructor rejects null.
            return this.id.GetHashCode();
        }

        public override string ToString()
        {
            return this.id;
        }
    }
}
