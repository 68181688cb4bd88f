/*
 * Holds a start and end DateTime pair, both set to default(DateTime), which is DateTime.MinValue,
 * when constructed.
 */
using System;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    internal class BoundaryTime
    {
        public BoundaryTime()
        {
            startDate = default(DateTime);
            endDate = default(DateTime);
        }

        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
}
