/*
 * Adds no members; outbound SMS reports display exactly as InfoReportDisplay does.
 */
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class OutboundSMSReportDisplay : InfoReportDisplay
    {
    }
}
