/*
 * Extension methods that turn an IJob's general properties into a JobProperties object, and merge
 * later property sets into an existing one. ToJobIdentifiers does the shared work: it normalizes
 * each display name into a key and pulls out the "Due Date" value on the way. ToJobProperties
 * builds a new object from it, while UpdateJobProperties merges into an existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public static class JobPropertiesExtension
	{
		public static JobProperties ToJobProperties(this IJob job)
		{
			DateTime? dueDate;
			var identifiers = job.GeneralProperties.ToJobIdentifiers(out dueDate);

			// With no due date, DateTime.MaxValue is used, so the job sorts after any dated one.
			if (!dueDate.HasValue)
				dueDate = DateTime.MaxValue;

			return new JobProperties(job.ObjectUniqueIdentifier, identifiers, dueDate.Value);
		}

		public static List<KeyValuePair<string, string>> ToJobIdentifiers(this IEnumerable<IGeneralProperty> generalProperties, out DateTime? dueDate)
		{
			var identifiers = new List<KeyValuePair<string, string>>();
			dueDate = null;

			foreach (var property in generalProperties)
			{
				// The rename to "JobId" happens before the empty check, so a property shown as
				// "Job" is kept under "JobId".
				var name = DefaultPropertyKeys.EnsureValidKey(property.DisplayName, false);
				if (name == "Job")
					name = "JobId";

				if (string.IsNullOrEmpty(name))
					continue;

				// Convert.ToDateTime parses with the current culture and throws on text it cannot
				// read. If several properties normalize to "Due Date", the last non-empty one
				// wins, and each is still added as an identifier.
				if (name.Equals("Due Date") && !string.IsNullOrEmpty(property.Value))
					dueDate = Convert.ToDateTime(property.Value);

				identifiers.Add(new KeyValuePair<string, string>(name, property.Value));
			}

			return identifiers;
		}

		public static void UpdateJobProperties(this JobProperties jobProperties, IEnumerable<IGeneralProperty> generalProperties)
		{
			DateTime? dueDate;
			var identifiers = generalProperties.ToJobIdentifiers(out dueDate);
			// The stored due date is changed only when the new properties carry one. A missing due
			// date keeps the old value.
			if (dueDate.HasValue)
				jobProperties.DueDate = dueDate.Value;

			// Replaces by key: an existing (JobId, "12") is removed and (JobId, "15") is appended,
			// so updated keys move to the end of the list. Keys not in the new set stay untouched.
			foreach (var identifier in identifiers)
			{
				if (jobProperties.Identifiers.Exists(x => x.Key == identifier.Key))
				{
					var kvp = jobProperties.Identifiers.First(x => x.Key == identifier.Key);
					jobProperties.Identifiers.Remove(kvp);
				}

				jobProperties.Identifiers.Add(identifier);
			}
		}
	}
}
