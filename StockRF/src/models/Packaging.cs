/*
 * Holds a packaging code and name, which only the class or its subclasses can set.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class Packaging
    {
        #region Properties
        /// <summary>
        /// Le code
        /// </summary>
        public string Code
        {
            get;
            protected set;
        }

        /// <summary>
        /// Le nom
        /// </summary>
        public string Name
        {
            get;
            protected set;
        }

        public string Designation
        {
            get
            {
                // With the one-argument constructor the name is empty, so code "PAL" gives "PAL "
                // with a trailing space.
                return Code + " " + Name;
            }
        }
        #endregion

        #region Constructeur
        public Packaging(string code)
          : this(code, string.Empty)
        {
        }

        public Packaging(string code, string name)
        {
            Code = code;
            Name = name;
        }
        #endregion
    }
}
