/*
 * An embedding vector stored as a plain list of doubles.
 */
using System;
using System.Collections.Generic;

namespace Embeddings.Models
{
    [Serializable]
    public class VectorEmbeddings : List<double>
    {
        public VectorEmbeddings()
        { }

        /// <summary>
        /// The cast selects the IEnumerable constructor; without it, this constructor would call
        /// itself.
        /// </summary>
        public VectorEmbeddings(List<double> list) : this((IEnumerable<double>)list) { }

        public VectorEmbeddings(IEnumerable<double> list)
        {
            this.AddRange(list);
        }
    }
}
