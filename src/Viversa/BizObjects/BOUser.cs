using System;
using System.Data;

using Viversa.BizObjects.Tas.DataLayers;

namespace Viversa.BizObjects
{
    public static class BOUser
    {
        /// <summary>The id of the mandator's user with that login, from the default data layer; null where there is none.</summary>
        /// <param name="activeOnly">Whether a user that is not active is passed over.</param>
        public static int? GetUserIdFromUsername(string login, Guid mandatorId, bool activeOnly)
        {
            DataTable users = new DataLayerDb().GetDataTable(null,
                "SELECT id FROM users WHERE mandator_id = @p0 AND login = @p1 AND (active = 1 OR @p2 = 0)",
                mandatorId, login, activeOnly);
            return users.Rows.Count == 0 ? (int?)null : Convert.ToInt32(users.Rows[0]["id"]);
        }
    }
}
