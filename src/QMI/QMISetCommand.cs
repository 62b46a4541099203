/*
 * Holds the outcome of one completed device-service command, matched by its request id. filldata
 * keeps a non-success status as given; otherwise it parses a clone of the response data and sets
 * status to -1 if parsing fails. getdataArray returns the parsed response only while status equals
 * QMI_ERR_NONE.
 */
using System;
using RenbeLia.QMI;

namespace RenbeLia.QMI
{
    public class QMISetCommand : IEquatable<QMISetCommand>
    {
        public UInt32 nRequestID;
        int status;

        QMIUtils.QMI_RESP_FORMAT _QMI_RESP_FORMAT;

        public QMISetCommand()
        {
            nRequestID = 0;
            status = 255;
            _QMI_RESP_FORMAT = null;
        }

        /// <summary>
        /// Equality looks only at the request id, so List Remove or Find treats any two entries
        /// with the same id as the same entry.
        /// </summary>
        public bool Equals(QMISetCommand other)
        {
            if (other == null) return false;
            return (this.nRequestID.Equals(other.nRequestID));
        }
        public void filldata(Array devsrvData, int status)
        {

            if (status != (int)QMIUtils.EnumStatus.QMI_ERR_NONE)
            {
                this.status = status;
                return;
            }
            Array _a = (Array)devsrvData.Clone();
            _QMI_RESP_FORMAT = new QMIUtils.QMI_RESP_FORMAT();
            if (_QMI_RESP_FORMAT.parser(_a))
            {
                this.status = status;
                return;
            }
            _QMI_RESP_FORMAT = null;
            this.status = -1;

        }
        public QMIUtils.QMI_RESP_FORMAT getdataArray()
        {
            if (this.status == (int)QMIUtils.EnumStatus.QMI_ERR_NONE)
                return _QMI_RESP_FORMAT;
            return null;
        }

        public int getStatus()
        {
            return status;
        }
    }
}
