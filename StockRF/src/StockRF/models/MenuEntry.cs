/*
 * Describes one menu item as a plain mutable holder of a display label, an ICommand to run and the
 * name of that function. All three start null after the parameterless constructor and are filled
 * in through the virtual properties.
 */
using System.Windows.Input;

namespace StockRF.models
{
    public class MenuEntry
    {
        protected string m_Label;
        public virtual string Label
        {
            get
            {
                return m_Label;
            }
            set
            {
                m_Label = value;
            }
        }

        protected ICommand m_Function;
        public virtual ICommand Function
        {
            get
            {
                return m_Function;
            }
            set
            {
                m_Function = value;
            }
        }

        protected string m_FunctionName;
        public virtual string FunctionName
        {
            get
            {
                return m_FunctionName;
            }
            set
            {
                m_FunctionName = value;
            }
        }

        public MenuEntry()
        { }
    }
}
