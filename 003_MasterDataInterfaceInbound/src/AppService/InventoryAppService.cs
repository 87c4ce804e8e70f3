/*
 * Declares a service class whose only member is an empty parameterless constructor, so it holds no
 * state and does no work.
 */
using MasterData.Data.EF;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace MasterData.Interface.Inbound.AppService
{
    public class InventoryAppService
    {
        public InventoryAppService()
        {
        }

    }
}
