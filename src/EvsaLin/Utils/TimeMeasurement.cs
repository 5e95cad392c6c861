/*
 * A single static stopwatch over Time.realtimeSinceStartup, shared by all callers. CheckTimer logs
 * the seconds since the last start or reset, and ResetTimer logs them and then restarts.
 */
using UnityEngine;

namespace EvsaLin.Utils
{
    public class TimeMeasurement
    {
        static float m_Time;
        public static void StartTimer()
        {
            m_Time = Time.realtimeSinceStartup;
        }

        public static void CheckTimer(string name)
        {
            Debug.LogFormat("{0} - {1:N2}", name, Time.realtimeSinceStartup - m_Time);
        }

        public static void ResetTimer(string name)
        {
            Debug.LogFormat("{0} - {1:N2}", name, Time.realtimeSinceStartup - m_Time);
            m_Time = Time.realtimeSinceStartup;
        }
    }
}
