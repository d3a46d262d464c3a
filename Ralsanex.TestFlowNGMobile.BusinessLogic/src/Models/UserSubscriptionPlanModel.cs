/*
 * Carries a user's subscription plan as a level index and status text.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    public class UserSubscriptionPlanModel
    {
        public int PlanLevelIndex { get; set; }
        public string Status { get; set; }
    }
}
