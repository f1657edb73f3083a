/*
 * Immutable language record holding a code, a description and a CodeLangueX3 value, all set once
 * by the constructor and exposed read-only.
 */
namespace com.jallarel.dotnet.stocksrf.models
{
    public class Language
    {
        protected string m_Code;
        protected string m_Description;
        protected string m_CodeLangueX3;

        public virtual string Code
        {
            get { return m_Code; }
        }

        public virtual string Description
        {
            get { return m_Description; }
        }

        public virtual string CodeLangueX3
        {
            get { return m_CodeLangueX3; }
        }

        public Language(string pCode, string pDescription, string pCodeLangueX3)
        {
            m_Code = pCode;
            m_Description = pDescription;
            m_CodeLangueX3 = pCodeLangueX3;
        }
    }
}
