/*
 * Schedules one local notification, id 1, for the time when stamina would be recharged.
 * PrepareNextStaminaNotification records the current time and the seconds still needed.
 * PlantNextStaminaNotification later subtracts the time that has passed and schedules the rest.
 * Plant does nothing until Prepare has run at least once, and nothing when stamina is already at
 * the recharge cap.
 */
using UnityEngine;
using Agasper;
using BusSimulator.Modules;
using BusSimulator.UI;

public class NotificationController : MonoBehaviour
{
    private static long TargetNextStaminaSec = 0;
    private static System.DateTime LastPlantedTime;
    private static bool NotificationPrepared;


    private void Awake()
    {
        
        
    }

    private static int GetNextStaminaSec()
    {
        int sec = 0;

        int currentStamina = GameController.Instance.player.Stamina;
        int maxStaminaRecharge = GameController.Instance.player.MaxStaminaRecharge;
        int posibleRecharge = maxStaminaRecharge - currentStamina;
        int timeRechargePerUnit = GameController.Instance.player.StaminaRechargeRate;

        // One unit is partly charged, with SecondsToRecharge left on it, and each remaining unit
        // takes the full rate. For example, cap 10, stamina 7, rate 300 and 120 seconds left give
        // (3 - 1) * 300 + 120 = 720.
        sec = (posibleRecharge - 1) * timeRechargePerUnit + GameController.Instance.player.SecondsToRecharge;

        return sec;
    }

    public static void PlantNextStaminaNotification()
    {
        if (NotificationPrepared)
        {
            if (GameController.Instance.player.Stamina < GameController.Instance.player.MaxStaminaRecharge)
            {
                System.TimeSpan timePassed = System.DateTime.Now.Subtract(LastPlantedTime);
                // Elapsed time is measured from Prepare, so a Plant call 200 seconds after a
                // 720-second target schedules the notice for 520 seconds.
                long delayStamina = TargetNextStaminaSec - (long)timePassed.TotalSeconds;
                // Clamp turns a negative delay into 0 and leaves a positive one as it is, so a
                // target already past is skipped below.
                delayStamina = (long)Mathf.Clamp((float)delayStamina, 0, (float)delayStamina);

                if (delayStamina > 0)
                {
                    // Cancelling id 1 first keeps only one stamina notice pending.
                    CancelAllNotification();

                    LocalNotification.SendNotification(1, delayStamina, "Stamina full!", "Let's play again", new Color32(0xff, 0x44, 0x44, 255), true, true, true, string.Empty, LocalNotification.NotificationExecuteMode.Inexact);
                }
            }
        }
    }

    public static void PrepareNextStaminaNotification()
    {
        LastPlantedTime = System.DateTime.Now;
        TargetNextStaminaSec = GetNextStaminaSec();
        NotificationPrepared = true;
    }

    public static void CancelAllNotification()
    {
        LocalNotification.CancelNotification(1);
    }

}
