/*
 * Describes a web service as a named set of field groups keyed by group name, and finds which
 * group holds a given field.
 */
using System.Linq;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class WebServiceDescription
    {
        
        #region Constructeurs
        public WebServiceDescription()
        {
            Groups = new Dictionary<string, WebServiceDescriptionGroup>();
        }


        public WebServiceDescription(string name) : this()
        {
            Name = name;
        }
        #endregion

        #region Methodes
        public void AddGroup(string fieldName, WebServiceDescriptionGroup fieldGroup )
        {
            // Dictionary.Add throws ArgumentException if the name is already present.
            Groups.Add( fieldName, fieldGroup);
        }

        public WebServiceDescriptionGroup GetFieldGroup(string fieldName)
        {
            // Returns the first group, in dictionary enumeration order, whose Fields contain
            // fieldName, or null when none does.
            return Groups.Values.FirstOrDefault( g => g.Fields.ContainsKey( fieldName ) );
        }
        #endregion

        #region Proprietes
        public string Name { get; set; }
        public Dictionary<string, WebServiceDescriptionGroup> Groups { get; set; }
        #endregion
    }
}
