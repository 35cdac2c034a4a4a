using System;
using UnityEngine;

public class ItweenShakeEffect : MonoBehaviour
{
    // the hourly gift is ready 30 minutes after the last one was taken
    public static bool isShake()
    {
        DateTime hourlyGiftDate = DateTime.Parse(Configuration.GetGiftTime("hourlygift_time"));
        return (DateTime.Now - hourlyGiftDate).TotalSeconds >= 1800;
    }
}
