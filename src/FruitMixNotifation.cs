/// <summary>
/// Notification manager whose pop-up override only calls the base behaviour.
/// </summary>
public class FruitMixNotifation : NotificationManager
{
	protected override void DoPopNotification(NotificationManager.NotificationItem item)
	{
		base.DoPopNotification(item);
	}
}
