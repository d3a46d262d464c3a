/*
 * Holds two helpers used by the sync worker. JobDeletionRequests deletes a local job only after
 * its deletion has been requested in every sync cycle for longer than a confirmation delay. Time
 * counts only between cycles that follow each other quickly; RequestDeletion is called during a
 * cycle and Process once at its end. LogBuilder gathers rows of values into LogField columns,
 * formats them line by line with a fixed format string and clears them on Flush.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    class JobDeletionRequests
    {
        private class DeletionRequest
        {
            /// <summary>
            /// Seconds counted toward the confirmation delay.
            /// </summary>
            public double AccumulatedTime { get; set; }
            /// <summary>
            /// The cycle in which the request was last renewed; a request not renewed in the cycle
            /// being processed is dropped.
            /// </summary>
            public int SyncCycle { get; set; }
        }

        private readonly int _confirmationDelay;
        private readonly int _maxValidDelay;
        private Dictionary<Guid, DeletionRequest> _requests = new Dictionary<Guid, DeletionRequest>();
        private DateTime lastCycleTimeStamp = DateTime.MinValue;
        private int _syncCycle;

        public JobDeletionRequests(int confirmationDelay)
        {
            _confirmationDelay = confirmationDelay;
            // Gaps between Process calls of this many seconds or more add no time. With 10 passed
            // in, only gaps under 5 seconds count, and deletion needs more than 10 counted
            // seconds.
            _maxValidDelay = confirmationDelay / 2;
        }

        public void Process()
        {
            if (_requests.Count != 0)
            {
                var now = DateTime.UtcNow;
                // lastCycleTimeStamp is updated only while requests exist. The first Process after
                // new requests arrive therefore usually sees a long gap and adds no time.
                var validDelay = (now - lastCycleTimeStamp).TotalSeconds < _maxValidDelay;

                // Remove stale requests
                var obsoleteRequestIds = _requests.Where(r => r.Value.SyncCycle != _syncCycle).Select(r => r.Key).ToArray();
                foreach (var id in obsoleteRequestIds)
                    _requests.Remove(id);

                // if valid, accumulate time
                if (validDelay)
                {
                    var elapsedTime = (now - lastCycleTimeStamp).TotalSeconds;
                    foreach (var request in _requests.Values)
                        request.AccumulatedTime += elapsedTime;

                    // action taking
                    var effectiveDeletionIds = _requests.Where(r => r.Value.AccumulatedTime > _confirmationDelay).Select(r => r.Key).ToArray();
                    foreach (var id in effectiveDeletionIds)
                    {
                        JobManager.DeleteLocalJob(id, false);
                        _requests.Remove(id);
                    }
                }

                lastCycleTimeStamp = now;
            }
            // Advanced on every call, even with no requests, so the next cycle's RequestDeletion
            // calls stamp the new number.
            _syncCycle++;
        }

        public void RequestDeletion(Guid jobId)
        {
            var validRequest = false;

            // A deletion is queued only when the job's manager exists and is not actively
            // synchronizing. The instance obtained through For is released in either case.
            if (JobManager.Exists(jobId))
            {
                var jm = JobManager.For(jobId);
                try
                {
                    validRequest = !jm.SynchroActive || jm.SynchroState == SynchroState.NotActive;
                }
                catch (Exception ex)
                {
                    Log.LogDebug(this, ex);
                }
                finally
                {
                    JobManager.Release(jobId);
                }
            }
            else
                JobManager.DeleteLocalJob(jobId, false);    // Job manager not instantiated yet, local job deleted directly

            // When no manager existed, the job was already deleted above and validRequest stays
            // false, so any pending request for it is discarded here.
            if (validRequest)
            {
                if (!_requests.ContainsKey(jobId))
                    _requests[jobId] = new DeletionRequest { AccumulatedTime = 0 };
                _requests[jobId].SyncCycle = _syncCycle;
            }
            else
            {
                // Remove previous request if invalid
                if (_requests.ContainsKey(jobId))
                    _requests.Remove(jobId);
            }
        }
    }

    class LogBuilder
    {
        private readonly int _numFields;
        private readonly string _format;
        private readonly LogField[] _fields;
        private int _numRows;

        public LogBuilder(string format, params LogField[] fields)
        {
            _numFields = fields.Length;
            // Counts placeholder matches, not distinct indices, so the format must contain exactly
            // one placeholder per field.
            var numArgs = new Regex("{(\\d+)}", RegexOptions.Compiled).Matches(format).Count;
            _fields = fields;
            if (numArgs != _numFields)
                throw new ArgumentException(string.Join("-", new[] { "format", "fields" }));
            _format = format;
        }

        public void Add(params object[] args)
        {
            if (args.Length != _numFields)
                throw new ArgumentException("args");
            // The first Add after a reset counts one extra row, so after n adds GetLines formats n
            // + 1 lines, rows 0 to n, each read from the LogField indexers.
            if (_numRows == 0)
                _numRows++;
            _numRows++;
            for (int i = 0; i < args.Length; i++)
                _fields[i].Add(args[i]);
        }

        public void Flush(Action<string> lineAction)
        {
            foreach (var line in GetLines())
                lineAction(line);
            // Reset empties the fields after output, so each Flush prints only the rows added
            // since the last one.
            Reset();
        }

        public string[] Flush()
        {
            var lines = GetLines();
            Reset();
            return lines;
        }

        private string[] GetLines()
        {
            var lines = new string[_numRows];
            var parms = new string[_numFields];
            for (int row = 0; row < _numRows; row++)
            {
                for (int field = 0; field < _numFields; field++)
                    parms[field] = _fields[field][row];
                lines[row] = string.Format(_format, parms);
            }
            return lines;
        }

        private void Reset()
        {
            _numRows = 0;
            for (int i = 0; i < _numFields; i++)
                _fields[i].Reset();
        }
    }
}
