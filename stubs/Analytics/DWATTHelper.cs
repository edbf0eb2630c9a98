// Stand-in for the analytics SDK (DWATTHelper): each event becomes one line of the log.
using UnityEngine;

public static class DWATTHelper
{
    public static void startStageEvent(string stage)
    {
        Debug.Log("Analytics: startStage " + stage);
    }

    public static void endStageEvent(bool cleared, int stars)
    {
        Debug.Log(string.Format("Analytics: endStage cleared={0} stars={1}", cleared, stars));
    }

    public static void logEvent(string name, params object[] values)
    {
        Debug.Log(string.Format("Analytics: {0} {1}", name, string.Join(",", values ?? new object[0])));
    }
}
