/*
 * Holds byte counts sent and received between a billing start date and end date.
 */
using MbnApi;
using System;

namespace RenbeLia.MBN
{
   public class BillingDataUsage
    {

        public DateTime BillingStartDate { get; set; }


        public DateTime BillingEndDate { get; set; }


        public UInt64 ByteSent { get; set; }


        public UInt64 ByteRecv { get; set; }


    }
}
