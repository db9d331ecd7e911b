/*
 * Keeps the permission DataTable passed to its constructor for a mobile user.
 */
using System.Data;

namespace dorteRo.BO
{
    /// <summary> 行動版使用者與其頁面權限 (AuthPO.GetMobileUserAuth 的結果) </summary>
    public class MUserInfo
    {
        private readonly DataTable auth;

        public MUserInfo(DataTable dt)
        {
            auth = dt;
        }
    }
}
