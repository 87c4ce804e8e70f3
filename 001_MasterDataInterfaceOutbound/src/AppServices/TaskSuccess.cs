/*
 * Holds a procedure name and its status text as settable string properties, with a parameterless
 * constructor.
 */
using Dapper;

namespace MasterData.Interface.Outbound.AppServices
{
    public class TaskSuccess
    {
        public string ProcuedureName { get; set; }
        public string Status { get; set; }

        public TaskSuccess()
        {
        }

    }
}
