/// <summary>
/// Explicit non-contiguous values; the default 0 names no member.
/// </summary>
public enum NarrativeData
{
    FirstTimeInHub = 2,
    SeeVirusMenu = 15,
    NewModes = 17,
    NewApexRushDialog = 18
}
