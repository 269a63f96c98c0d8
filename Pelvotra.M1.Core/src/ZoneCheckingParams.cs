/*
 * Carries, with fixed values, the device, reference position report, message text and language
 * file a zone check needs; only GprsClientSender can be set after construction.
 */
using System.Net.Sockets;

namespace Pelvotra.M1.Core
{
    public class ZoneCheckingParams
    {
        private Device _dev;
        private LocationReport _lrReference;
        private string _sMessage;
        private LanguageFile _lfToUse;
        /// <summary>
        /// Typed as object and not set by the constructor, so it stays null until assigned.
        /// </summary>
        private object _gprsClientSender;

        public ZoneCheckingParams(Device dev, LocationReport lrReference, string sMessage, LanguageFile lfToUse)
        {
            _dev = dev;
            _lrReference = lrReference;
            _sMessage = sMessage;
            _lfToUse = lfToUse;
        }
        public Device Dev
        {
            get { return _dev; }

        }
        public LocationReport LRReference
        {
            get { return _lrReference; }

        }
        public string SMessage
        {
            get { return _sMessage; }

        }
        public LanguageFile LFToUse
        {
            get { return _lfToUse; }

        }
        public object GprsClientSender
        {
            get { return _gprsClientSender; }
            set { _gprsClientSender = value; }
        }
    }
}
