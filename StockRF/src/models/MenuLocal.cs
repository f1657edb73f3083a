/*
 * Base class for menus, carrying an integer code and a name that only derived classes can change.
 * ToString shows the name, while equality and ordering use the code alone, so two menus with the
 * same code but different names are equal.
 */
using System;

namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// This abstract entity defines the base of all menus
    /// </summary>
    /// 
    public abstract class MenuLocal : IComparable<MenuLocal>, IEquatable<MenuLocal>

    {
        
        public virtual int Code { get; protected set; }

        public virtual string Name { get; protected set; }



        public MenuLocal(int code, string name)
        {
            Code = code;
            Name = name;
        }


        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Expects a non-null argument, since it reads type.Code directly.
        /// </summary>
        public virtual bool Equals(MenuLocal type)
        {
            return Code.Equals(type.Code);
        }
        public virtual int CompareTo(MenuLocal type)
        {
            return Code.CompareTo(type.Code);
        }
    }
}
