namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Feature permissions are Permission rows of Access_Type 3 whose Access_Value the message server creates as
    /// 2001-2024 and 3001 (TMGateway InsertPermissions); SecurityToken.HasAccess asks the value as text.
    /// Outbox is 2018, the value the outbox window asks before it lists every user's messages. Which of the
    /// unnamed values are live tracking and device export no file says: they hold -1, which no permission row
    /// has, so HasAccess refuses them.
    /// </summary>
    public enum Privilege { LivetrackingView = -1, DeviceExport = -1, Outbox = 2018 }
}
