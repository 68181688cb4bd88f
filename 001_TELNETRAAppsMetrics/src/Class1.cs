namespace TELNETRA.Apps.Metrics
{
}
