/*
 * Fetches the signed-in user's subscription plan from the account service and reports it through a
 * callback. GetUserSubscriptionPlan builds an authenticated GET request and starts it
 * asynchronously, returning before any response. The response handler reads the body, picks a plan
 * and invokes the callback in all cases. No active plan gives a model with level 0 and the expired
 * status, while an exception while reading or parsing gives null.
 */
using Ralsanex.Mvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.BusinessLogic.ServerModels;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNG.ViewModels.Login
{
   public class UserSubscriptionPlanInfo
   {
      private readonly ServerConfigurationService serverConfigService;
      private readonly IUserAuthentication authentication;
      private const string ExpiredStatus = "Expired";
      
      public UserSubscriptionPlanInfo(ServerConfigurationService serverConfigService, IUserAuthentication authentication)
      {
         this.serverConfigService = serverConfigService;
         this.authentication = authentication;
      }

      public void GetUserSubscriptionPlan(Action<UserSubscriptionPlanModel> onSubscriptionPlanValidationCompleted)
      {
         try
         {
            // Prepare the webrequest.
            var tagUrl = $"{serverConfigService.Current.TFSWebApiAddress}/{"accountmanager/v1/account/plan/subscriptions"}";
            var webRequest = WebRequestHelper.CreateHttpWebRequest(tagUrl, "GET", "application/json");
            // The session token is read at request time; the debug log records only whether it is
            // present, not its value.
            webRequest.Headers["TFS_AUTH_TOKEN"] = authentication.ServerSessionToken;
            Log.LogDebug(this, "UserSubscription plan request server token set: " + !string.IsNullOrEmpty(webRequest.Headers["TFS_AUTH_TOKEN"]));

            // The callback runs from the response handler on whichever thread completes the
            // request, not on the caller's thread.
            webRequest.BeginGetResponse(result => ProcessWebResponseAndNotify(result, webRequest, onSubscriptionPlanValidationCompleted), null);
         }
         catch (Exception e)
         {
            // Failures while building or starting the request are logged and then reach the caller
            // as a plain Exception.
            Log.LogDebug(this, $"Exception in getting user subscription plan. Message: {e.Message} ");
            throw new Exception();
         }
      }

      private void ProcessWebResponseAndNotify(IAsyncResult result, HttpWebRequest webRequest, Action<UserSubscriptionPlanModel> onSubscriptionPlanValidationCompleted)
      {
         // Stays null if anything below throws, and the callback then receives null.
         UserSubscriptionPlanModel userSubscriptionPlanModel = null;
         try
         {
            var webResponse = webRequest.EndGetResponse(result);
            var responseData = string.Empty;
            using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
            {
               responseData = responseStream.ReadToEnd();
            }

            var userPlanDetails = BuildUserPlan(responseData);
            // A null plan from BuildUserPlan becomes level 0 with the Expired status instead of
            // null.
            userSubscriptionPlanModel = new UserSubscriptionPlanModel()
            {
               PlanLevelIndex = userPlanDetails?.PlanLevelIndex ?? 0,
               Status = userPlanDetails == null ? ExpiredStatus : userPlanDetails.Status
            };
            Log.LogDebug(this, $"UserSubscription plan detail PlanLevelIndex:{userSubscriptionPlanModel.PlanLevelIndex},Status:{userSubscriptionPlanModel.Status}");
         }
         catch (Exception e)
         {
            Log.LogDebug(this, $"Exception in getting user subscription plan. Message: {e.Message} ");
         }
         finally
         {
            onSubscriptionPlanValidationCompleted(userSubscriptionPlanModel);
         }
      }

      private UserSubscriptionPlan BuildUserPlan(string responseData)
      {
         JObject jobj = JObject.Parse(responseData);
         UserSubscriptionPlan userPlan = null;
         if (jobj != null)
         {
            // Only a status code of 200 inside the JSON body counts. A missing data, status or
            // code member makes this indexer chain throw, which the caller catches and turns into
            // a null result.
            if (jobj["data"]["status"]["code"].ToString() == "200")
            {
               JToken resultToken = jobj["data"]["result"];
               if (resultToken.HasValues)
               {
                  SubscriptionPlanInfo subscriptionPlanInfo = JsonConvert.DeserializeObject<SubscriptionPlanInfo>(resultToken.ToString());
                  // Status is compared after ToLower, so "Active" and "ACTIVE" both match. Of the
                  // active plans, the one that started first is chosen; an empty active list gives
                  // null, since Min is then never evaluated.
                  var activeList = subscriptionPlanInfo.UserSubscriptionPlanModel.Where(o => o.Status.ToLower() == "active");
                  // If several active plans share the earliest start date, the first in list order
                  // wins.
                  userPlan = activeList.FirstOrDefault(o => o.PlanStartDate == activeList.Min(p => p.PlanStartDate));
               }
            }
         }
         return userPlan;
      }
   }
}
