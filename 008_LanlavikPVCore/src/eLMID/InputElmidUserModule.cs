using Lanlavik.PV.Common.eLMID;

using Lanlavik.PV.Core.eLMID.InputElmidUser;

using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.eLMID
{
    /// <summary>
    /// Module de saisie UI pour l'utilisateur Elmid
    /// </summary>
    public class InputElmidUserModule : UIItemModule<ElmidUser, ElmidUserView>
    {
    }
}
