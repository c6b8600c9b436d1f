/*
 * Holds one planning query and its result. Done covers the four terminal statuses, while Usable
 * also requires Complete or Partial and at least one path entry.
 */
using System.Collections.Generic;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// One planning query and its result.
    /// </summary>
    public sealed class PlanRequest
    {
        public IPlanProblem Problem;
        public int Start;
        public PlanStatus Status;
        public float Cost;
        public int NodesUsed;
        public float RequestedAt;
        public int WorldVersion;
        public object Tag;
        /// <summary>
        /// Readonly, so the list instance cannot be replaced, only its contents changed.
        /// </summary>
        public readonly List<int> Path = new List<int>();

        public bool Done
        {
            get
            {
                return Status == PlanStatus.Complete || Status == PlanStatus.Partial
                       || Status == PlanStatus.Failed || Status == PlanStatus.InvalidStart;
            }
        }

        public bool Usable
        {
            get { return (Status == PlanStatus.Complete || Status == PlanStatus.Partial) && Path.Count > 0; }
        }
    }
}
