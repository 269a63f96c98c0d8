// Stand-in for the client's web reference to the maker's update service (UpdateCheck, service MSForms),
// which is not in this repository: only the status enum SystemComponentStatus reads. The values are those
// ServerComponent.CurrentStatus takes during an update: 3 asks for it (TMConstants.ComponentStatus.DOWNLOADING),
// the servers answer 5 (TMWebComm, TMGateway), 6-8 as TMConstants.ComponentStatus; 9 and 10 are kept apart
// from the servers' other statuses (0-2, 11-13).
namespace pelvotra_m1_win_client_UpdateCheck.MSForms
{
    public enum UpdateStatus
    {
        DOWNLOADING = 3,
        COMMINSTALLERDOWNLOADING = 5,
        MSGINSTALLERDOWNLOADING = 5,
        CLIENTDOWNLOADCOMPLETE = 6,
        UPDATECOMPONENTFAILED = 7,
        COMMUPDATECOMPLETE = 8,
        MSGUPDATECOMPLETE = 8,
        COMMUPDATINGSITEFILES = 9,
        MSGUPDATINGSITEFILES = 9,
        MSGINSTALLINGINSTALLER = 10
    }
}
