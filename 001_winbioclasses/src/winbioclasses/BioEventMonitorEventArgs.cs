using System;


namespace winbioclasses
{
    /// <summary>
    /// Arguments carried by Program.MonitorBioEvent. All values are fixed when the object is built
    /// and are exposed read-only.
    /// </summary>
    public class BioEventMonitorEventArgs : EventArgs
    {
        internal winbiowrapper.Types.WINBIO_EVENT_TYPE _type;
        internal uint _unitId;
        internal winbiowrapper.Types.WINBIO_REJECT_DETAIL _reject;
        internal winbiowrapper.Types.WINBIO_ERRORS _error;
        internal Identity _identity;
        internal winbiowrapper.Types.FingerPos _finger;

        /// <summary>
        /// Returns the finger that was swiped
        /// </summary>
        public winbiowrapper.Types.FingerPos Finger
        {
            get
            {
                return this._finger;
            }

        }

        /// <summary>
        /// Returns the identity object or blank if the user swipe was faulty
        /// </summary>
        public Identity UnclaimedIdentity
        {
            get
            {
                return this._identity;
            }

        }

        /// <summary>
        /// Returns the error code received from winbio
        /// </summary>
        public winbiowrapper.Types.WINBIO_ERRORS Error
        {
            get
            {
                return this._error;
            }

        }

        /// <summary>
        /// Returns the reject error code that is received in case the swiping did not match
        /// </summary>
        public winbiowrapper.Types.WINBIO_REJECT_DETAIL Reject
        {
            get
            {
                return this._reject;
            }

        }

        /// <summary>
        /// Returns the unit identification that was used whle the swipe was being monitored.
        /// </summary>
        public uint UnitID
        {
            get
            {
                return this._unitId;
            }

        }

        /// <summary>
        /// Returns the event that took place.
        /// </summary>
        public winbiowrapper.Types.WINBIO_EVENT_TYPE Type
        {
            get
            {
                return this._type;
            }

        }



        /// <summary>
        /// Internal, so only code inside this assembly can create these arguments. idt may be null,
        /// or an Identity whose fields are defaults, when the swipe could not be resolved.
        /// </summary>
        internal BioEventMonitorEventArgs(winbiowrapper.Types.WINBIO_EVENT_TYPE evt, uint uid, winbiowrapper.Types.WINBIO_REJECT_DETAIL r, winbiowrapper.Types.WINBIO_ERRORS err, Identity idt, winbiowrapper.Types.FingerPos fing )
        {
            this._type = evt;
            this._unitId = uid;
            this._reject = r;
            this._error = err;
            this._identity = idt;
            this._finger = fing;
        }

    }
}
