using System.Collections.Generic;

namespace com.jallarel.dotnet.stockrf.webservices
{
    /// <summary>
    /// A table of a call: its group ID, its declared dimension and its lines.
    /// </summary>
    public class X3Table
    {
        public string ID { get; }
        public int Dim { get; }
        public List<X3TableLine> Lines { get; } = new List<X3TableLine>();

        /// <summary>
        /// Number of lines held (the declared dimension is Dim).
        /// </summary>
        public int Size => Lines.Count;

        public X3Table(int size, string id)
        {
            Dim = size;
            ID = id;
        }

        public void Add(X3TableLine line)
        {
            Lines.Add(line);
        }

        public override string ToString()
        {
            return string.Join(";", Lines);
        }
    }
}
