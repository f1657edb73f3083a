/*
 * Pairs a code with an asynchronous action and an optional role that defaults to null; outside
 * code can only read them, and nothing here invokes the action.
 */
using StockRF.models;
using System;
using System.Threading.Tasks;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class FunctionX3
    {
        protected String m_Code;
        protected Func<Task> m_Function;
        protected RoleRF m_RoleRf;
        public string Code { get => m_Code; }
        public Func<Task> Function { get => m_Function; }
        public RoleRF Role { get => m_RoleRf; }

        public FunctionX3(String pCode, Func<Task> pFunction, RoleRF pRoleRf = null)
        {
            m_Code = pCode;
            m_Function = pFunction;
            m_RoleRf = pRoleRf;
        }
    }
}
