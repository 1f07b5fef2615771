namespace Lanlavik.PV.Common.Right
{
    /// <summary>The "UserInfos" function: the profile of the current user.</summary>
    public class UserInfoFunction : FunctionPV
    {
        public UserInfoFunction()
        {
            Id = "UserInfos";
        }

        public ThirdUserKind ThirdUserKind { get; set; }

        public MoralThirdKind CurrentUserAttachedMoralThirdKind { get; set; }

        public UserKind UserKind { get; set; }

        public bool IsUserAdmin { get; set; }

        public System.Guid ThirdId { get; set; }
    }
}
