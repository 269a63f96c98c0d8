namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Feature permissions are Permission rows of Access_Type 3 whose Access_Value the message server creates as
    /// 2001-2024 and 3001 (TMGateway InsertPermissions); SecurityToken.HasAccess asks the value as text.
    /// Outbox is 2018, the value the outbox window asks before it lists every user's messages. Device export and
    /// live tracking take values no other name holds (see AdministratorPermission).
    /// </summary>
    public enum Privilege { LivetrackingView = 2024, DeviceExport = 2013, Outbox = 2018 }
}
