/*
 * Deserialises a subscription list with Newtonsoft.Json. The list key fills
 * UserSubscriptionPlanModel, and each entry gives a plan start date, a plan level index and a
 * status string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.ServerModels
{
    public class SubscriptionPlanInfo
    {
        [JsonProperty("list")]
        public List<UserSubscriptionPlan> UserSubscriptionPlanModel { get; set; }
        
    }
    public class UserSubscriptionPlan
    {
        [JsonProperty("planStartDate")]
        public DateTime PlanStartDate { get; set; }
        [JsonProperty("planLevelIndex")]
        public int PlanLevelIndex { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }

    }
}
