namespace Pelvotra.M1.Win.Client
{
    /// <summary>ServerComponent.CurrentStatus as the message server sets it (TMGateway ApplyStatusInDB): stopped 0, starting 1, running 2, detecting modems 13.</summary>
    public enum ESystemComponentStatus { Stopped = 0, Starting = 1, Running = 2, ModemDetecting = 13 }
}
