/*
 * Builds and posts the periodic report packet, which the 90 s send timer runs. SendMessage fills
 * packet.info and then adds three rows to packet.data, each holding nested DataTables. The first
 * is a bandwidth history drained from the per-minute throughput list. The second is current-hour
 * and last-hour usage read from the monitor card. The third is WAN quality drained from the 10 s
 * samples. Both sample lists are shared with the timer callbacks, so they are read and cleared
 * under their ReaderWriterLockSlim. The packet, with a SHA-256 checksum of its data part, is
 * posted only while the server's reply has set ENABLE_REPORTING, and the reply updates state and
 * uuid.
 */
using NLog;
using System;
using System.Data;
using System.Dynamic;
using Newtonsoft.Json;
using RenbeLia.MBN;

namespace RenbeLia.CloudService
{
    public partial class CSBuildMessage
    {
        /// <summary>
        /// Builds the whole packet and drains both sample lists even when reporting is disabled, so
        /// samples collected while disabled are discarded rather than sent later; only the final
        /// post depends on current_state.
        /// </summary>
        private void SendMessage()
        {
            SendMSGPacket packet = new SendMSGPacket();
            // info is an ExpandoObject, so only the keys assigned below appear in the JSON object.
            packet.info = new ExpandoObject();
            packet.info.software_version = get_software_version();
            packet.info.platform = "Windows";

            // Before any server reply has supplied a uuid, UUID is empty and the "uuid" key is
            // left out of info entirely rather than sent as an empty string.
            if (!string.IsNullOrEmpty(UUID))
            {
                packet.info.uuid = UUID;
            }

            packet.sn = SN;

            DataSet dataSet = new DataSet("dataSet");
            dataSet.Namespace = "NetFrameWork";
            // Newtonsoft writes a DataTable as a JSON array of row objects keyed by column name,
            // so packet.data becomes an array of {"type": ..., "data": {...}} entries.
            packet.data = new DataTable("data");
            DataColumn col1 = new DataColumn("type", typeof(string));
            DataColumn col2 = new DataColumn("data", typeof(ExpandoObject));
            packet.data.Columns.Add(col1);
            packet.data.Columns.Add(col2);
            dataSet.Tables.Add(packet.data);

            DataRow row = packet.data.NewRow();
            row["type"] = this.DEV_BANDWIDTH_HIST;
            // The ExpandoObject is stored in the cell by reference, so fields assigned to infoData
            // after the row is added, such as bw_list below, still appear in the serialized row.
            dynamic infoData = new ExpandoObject();
            infoData.unit = "kbps";
            // This version goes out as the JSON string "1", whereas the usage record below assigns
            // the number 1.
            infoData.version = "1";
            row["data"] = infoData;
            packet.data.Rows.Add(row);

            DataSet dataSet1 = new DataSet("dataSet");
            dataSet1.Namespace = "NetFrameWork";
            infoData.bw_list = new DataTable("bw_list");
            DataColumn col3 = new DataColumn("id", typeof(UInt32));
            DataColumn col4 = new DataColumn("dtx", typeof(UInt64));
            DataColumn col5 = new DataColumn("drx", typeof(UInt64));
            DataColumn col6 = new DataColumn("ts", typeof(UInt64));
            infoData.bw_list.Columns.Add(col3);
            infoData.bw_list.Columns.Add(col4);
            infoData.bw_list.Columns.Add(col5);
            infoData.bw_list.Columns.Add(col6);
            dataSet1.Tables.Add(infoData.bw_list);

            // A write lock rather than a read lock is taken because the list is cleared inside the
            // same critical section; RecordPerformance waits until the drain completes.
            if (_lock_performace.TryEnterWriteLock(2000))
            {
                try
                {
                    // Each one-minute throughput record becomes one bw_list row, with the adapter
                    // id fixed at 1.
                    foreach (var snapshot in last_performace_record_per_minute)
                    {
                        row = infoData.bw_list.NewRow();
                        row["id"] = 1;
                        // Convert.ToUInt64 rounds a double to the nearest integer, with ties going
                        // to even: 12.6 kbps gives 13 and 12.5 gives 12.
                        row["dtx"] = Convert.ToUInt64(snapshot.tput_tx);
                        row["drx"] = Convert.ToUInt64(snapshot.tput_rx);
                        // Converts to Unix seconds: the time is converted to UTC and the epoch is
                        // subtracted, so a time 90 seconds past the epoch gives 90.
                        row["ts"] = Convert.ToInt64(snapshot.time.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                        infoData.bw_list.Rows.Add(row);
                    }
                    // Clearing under the same lock means each record is sent in exactly one
                    // packet, and none is lost between the read and the clear.
                    last_performace_record_per_minute.Clear();
                }
                finally
                {
                    _lock_performace.ExitWriteLock();
                }
            }
            else
            {
                // If the lock is not obtained within 2 s, bw_list goes out empty and the records
                // stay in the list for the next packet.
                logger.Error("Fatal: Cannot get lock (_lock_performace)");
            }

            row = packet.data.NewRow();
            row["type"] = this.DEV_USAGE;
            dynamic infoData1 = new ExpandoObject();
            infoData1.unit = "KB";
            infoData1.version = 1;
            row["data"] = infoData1;
            // The dev_usage record carries four rows: all_wan for the current and previous hour,
            // then Cellular for the same two hours.
            packet.data.Rows.Add(row);

            DataSet dataSet2 = new DataSet("dataSet");
            dataSet2.Namespace = "NetFrameWork";
            infoData1.usage_list = new DataTable("usage_list");
            col1 = new DataColumn("wan_name", typeof(string));
            col2 = new DataColumn("id", typeof(UInt32));
            col3 = new DataColumn("tx", typeof(UInt64));
            col4 = new DataColumn("rx", typeof(UInt64));
            col5 = new DataColumn("timestamp", typeof(UInt64));
            infoData1.usage_list.Columns.Add(col1);
            infoData1.usage_list.Columns.Add(col2);
            infoData1.usage_list.Columns.Add(col3);
            infoData1.usage_list.Columns.Add(col4);
            infoData1.usage_list.Columns.Add(col5);
            dataSet2.Tables.Add(infoData1.usage_list);

            DailyDataUsage allDevCurrHourUsage = this.monitor_card.GetDevCurrentHourUsage();
            row = infoData1.usage_list.NewRow();
            row["wan_name"] = "all_wan";
            row["id"] = 0;
            // Byte counts become KB by dividing by 1024, so 2048 bytes sent gives tx 2.
            row["tx"] = allDevCurrHourUsage.ByteSent / 1024;
            row["rx"] = allDevCurrHourUsage.ByteRecv / 1024;
            // The same Unix-seconds conversion as the bandwidth rows, taken from the usage
            // record's date.
            row["timestamp"] = Convert.ToInt32(allDevCurrHourUsage.date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            infoData1.usage_list.Rows.Add(row);

            DailyDataUsage allDevLastHourUsage = this.monitor_card.GetDevLastHourUsage();
            row = infoData1.usage_list.NewRow();
            row["wan_name"] = "all_wan";
            row["id"] = 0;
            row["tx"] = allDevLastHourUsage.ByteSent / 1024;
            row["rx"] = allDevLastHourUsage.ByteRecv / 1024;
            row["timestamp"] = Convert.ToInt32(allDevLastHourUsage.date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            infoData1.usage_list.Rows.Add(row);

            // The Cellular rows reuse the all-device usage objects, so they carry the same numbers
            // as the all_wan rows, under id 1 instead of 0.
            DailyDataUsage usageCell = allDevCurrHourUsage;
            row = infoData1.usage_list.NewRow();
            row["wan_name"] = "Cellular";
            row["id"] = 1;
            row["tx"] = usageCell.ByteSent / 1024;
            row["rx"] = usageCell.ByteRecv / 1024;
            row["timestamp"] = Convert.ToInt32(usageCell.date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            infoData1.usage_list.Rows.Add(row);

            DailyDataUsage usageLastCell = allDevLastHourUsage;
            row = infoData1.usage_list.NewRow();
            row["wan_name"] = "Cellular";
            row["id"] = 1;
            row["tx"] = usageLastCell.ByteSent / 1024;
            row["rx"] = usageLastCell.ByteRecv / 1024;
            row["timestamp"] = Convert.ToInt32(usageLastCell.date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            infoData1.usage_list.Rows.Add(row);

            // create record
            row = packet.data.NewRow();
            // The wan_quality record describes the adapter in "wan" and lists one "stat" row per
            // 10 s sample.
            row["type"] = this.WAN_QUALITY;
            dynamic infoData2 = new ExpandoObject();
            row["data"] = infoData2;
            packet.data.Rows.Add(row);

            // After serialization, the key "_adaptor_1_adaptor_" is replaced with "1", so wan
            // becomes {"1": {type, name}}, and the id 1 in each stat row refers to that entry.
            infoData2.wan = new _wan_quality_wan();
            infoData2.wan._adaptor_1_adaptor_ = new _wan_adaptor_info()
            {
                type = "cellular",
                name = "Cellular",
            };

            DataSet dataSet3 = new DataSet("dataSet");
            dataSet3.Namespace = "NetFrameWork";
            // Each stat row pairs a sample's ts with its own nested "wan" table holding that
            // sample's single row.
            infoData2.stat = new DataTable("stat");
            DataColumn col12 = new DataColumn("ts", typeof(UInt64));
            DataColumn col13 = new DataColumn("wan", typeof(DataTable));
            infoData2.stat.Columns.Add(col12);
            infoData2.stat.Columns.Add(col13);
            dataSet3.Tables.Add(infoData2.stat);

            // A read lock suffices because this loop only reads the samples; clearing happens
            // under a separate write lock afterwards.
            if (_lock_wan_monitoring.TryEnterReadLock(2000))
            {
                try
                {
                    foreach (wan_quality_collection monitoring in last_90s_wan_monitoring)
                    {
                        row = infoData2.stat.NewRow();
                        row["ts"] = monitoring.ts;
                        // Each sample gets a fresh table, so the set of columns can differ from
                        // one sample to the next; the placeholder name is stripped from the JSON
                        // text before posting.
                        DataTable rowWanTbl = new DataTable("__wan_tobereplace__");
                        row["wan"] = rowWanTbl;
                        infoData2.stat.Rows.Add(row);

                        DataSet dataSet4 = new DataSet("dataSet");
                        dataSet4.Namespace = "NetFrameWork";
                        dataSet4.Tables.Add(rowWanTbl);
                        DataColumn col22 = new DataColumn("id", typeof(UInt32));
                        DataColumn col23 = new DataColumn("rsrq", typeof(double));
                        DataColumn col24 = new DataColumn("tac", typeof(UInt64));
                        DataColumn col25 = new DataColumn("mcc", typeof(string));
                        DataColumn col26 = new DataColumn("bearer", typeof(string));
                        DataColumn col27 = new DataColumn("sinr", typeof(double));
                        DataColumn col28 = new DataColumn("plmn", typeof(UInt64));
                        DataColumn col29 = new DataColumn("sigbar", typeof(UInt32));
                        DataColumn col30 = new DataColumn("mnc", typeof(string));
                        rowWanTbl.Columns.Add(col22);
                        rowWanTbl.Columns.Add(col23);
                        rowWanTbl.Columns.Add(col24);
                        rowWanTbl.Columns.Add(col25);
                        rowWanTbl.Columns.Add(col26);
                        rowWanTbl.Columns.Add(col27);
                        rowWanTbl.Columns.Add(col28);
                        rowWanTbl.Columns.Add(col29);
                        rowWanTbl.Columns.Add(col30);
                        // The lms column is added only for a positive value, so a sample without
                        // it has no "lms" key rather than a null one; rat below follows the same
                        // rule for an empty string.
                        if (monitoring.lms > 0)
                        {
                            DataColumn col31 = new DataColumn("lms", typeof(Int32));
                            rowWanTbl.Columns.Add(col31);
                        }
                        if (!string.IsNullOrEmpty(monitoring.rat))
                        {
                            DataColumn col32 = new DataColumn("rat", typeof(string));
                            rowWanTbl.Columns.Add(col32);
                        }
                        DataColumn col33 = new DataColumn("cband", typeof(string));
                        DataColumn col34 = new DataColumn("rssi", typeof(Int32));
                        DataColumn col35 = new DataColumn("rsrp", typeof(Int32));
                        DataColumn col36 = new DataColumn("lcid", typeof(UInt64));
                        DataColumn col37 = new DataColumn("cid", typeof(UInt64));
                        DataColumn col38 = new DataColumn("ssc", typeof(Int32));
                        rowWanTbl.Columns.Add(col33);
                        rowWanTbl.Columns.Add(col34);
                        rowWanTbl.Columns.Add(col35);
                        rowWanTbl.Columns.Add(col36);
                        rowWanTbl.Columns.Add(col37);
                        rowWanTbl.Columns.Add(col38);
                        DataRow row1 = rowWanTbl.NewRow();
                        row1["lcid"] = monitoring.lcid;
                        row1["cid"] = monitoring.cid;
                        row1["id"] = 1;
                        row1["rsrq"] = monitoring.rsrq;
                        row1["tac"] = monitoring.tac;
                        row1["mcc"] = monitoring.mcc;
                        row1["bearer"] = monitoring.bearer;
                        row1["sinr"] = monitoring.sinr;
                        row1["plmn"] = monitoring.plmn;
                        row1["sigbar"] = monitoring.sigbar;
                        if (monitoring.lms > 0)
                        {
                            row1["lms"] = monitoring.lms;
                        }
                        if (!string.IsNullOrEmpty(monitoring.rat))
                        {
                            row1["rat"] = monitoring.rat;
                        }
                        row1["mnc"] = monitoring.mnc;
                        row1["cband"] = monitoring.cband;
                        row1["rssi"] = monitoring.rssi;
                        row1["rsrp"] = monitoring.rsrp;
                        // ssc 0 marks the primary carrier; secondary carriers in the scc table are
                        // numbered from 0 as well.
                        row1["ssc"] = 0;

                        // Support for scc
                        if (monitoring.scc != null)
                        {
                            // When a secondary carrier is present, an "scc" column holding a
                            // nested table is added, with one row for scc and a second row for
                            // scc2 when that is also set.
                            DataTable rowSccTbl = new DataTable("__scc_tobereplace__");
                            rowWanTbl.Columns.Add(new DataColumn("scc", typeof(DataTable)));
                            row1["scc"] = rowSccTbl;

                            DataSet sccDataSet = new DataSet("dataSet");
                            sccDataSet.Namespace = "NetFrameWork";

                            sccDataSet.Tables.Add(rowSccTbl);
                            DataColumn sccColBand = new DataColumn("cband", typeof(string));
                            DataColumn sccColRssi = new DataColumn("rssi", typeof(Int32));
                            DataColumn sccColRsrp = new DataColumn("rsrp", typeof(Int32));
                            DataColumn sccColRsrq = new DataColumn("rsrq", typeof(double));
                            DataColumn sccColSinr = new DataColumn("sinr", typeof(double));
                            DataColumn sccColSsc = new DataColumn("ssc", typeof(Int32));
                            rowSccTbl.Columns.Add(sccColBand);
                            rowSccTbl.Columns.Add(sccColRssi);
                            rowSccTbl.Columns.Add(sccColRsrp);
                            rowSccTbl.Columns.Add(sccColRsrq);
                            rowSccTbl.Columns.Add(sccColSinr);
                            rowSccTbl.Columns.Add(sccColSsc);
                            DataRow sccRow = rowSccTbl.NewRow();
                            sccRow["cband"] = monitoring.scc.cband;
                            sccRow["rssi"] = monitoring.scc.rssi;
                            sccRow["rsrp"] = monitoring.scc.rsrp;
                            sccRow["rsrq"] = monitoring.scc.rsrq;
                            sccRow["sinr"] = monitoring.scc.sinr;
                            sccRow["ssc"] = 0;
                            rowSccTbl.Rows.Add(sccRow);

                            // Support 2 sscs
                            if (monitoring.scc2 != null)
                            {
                                sccRow = rowSccTbl.NewRow();
                                sccRow["cband"] = monitoring.scc2.cband;
                                sccRow["rssi"] = monitoring.scc2.rssi;
                                sccRow["rsrp"] = monitoring.scc2.rsrp;
                                sccRow["rsrq"] = monitoring.scc2.rsrq;
                                sccRow["sinr"] = monitoring.scc2.sinr;
                                // The second secondary carrier is marked with ssc 1.
                                sccRow["ssc"] = 1;
                                rowSccTbl.Rows.Add(sccRow);
                            }
                            sccDataSet.AcceptChanges();
                        }
                        // row1 is added only after its optional scc cell is filled, so the table
                        // receives the complete row.
                        rowWanTbl.Rows.Add(row1);
                        dataSet4.AcceptChanges();
                    }
                }
                finally
                {
                    _lock_wan_monitoring.ExitReadLock();
                }
            }
            else
            {
                logger.Error("Fatal: Cannot get _lock_wan_monitoring");
            }

            // The clear needs a write lock, and ReaderWriterLockSlim, without recursion enabled,
            // throws if a write lock is requested while the read lock is held, so this happens
            // only after ExitReadLock.
            if (_lock_wan_monitoring.TryEnterWriteLock(2000))
            {
                try
                {
                    last_90s_wan_monitoring.Clear();
                }
                finally
                {
                    _lock_wan_monitoring.ExitWriteLock();
                }
            }
            else
            {
                logger.Error("Fatal: Cannot get write _lock_wan_monitoring");
            }

            // The packet is built and the lists are drained regardless of state, but the packet is
            // sent only while the last server reply set ENABLE_REPORTING.
            if (current_state == STATE_CLOUD.ENABLE_REPORTING)
            {
                // Only packet.data is serialized here, because the checksum covers the data part
                // alone.
                var serializedStruct = JsonConvert.SerializeObject(packet.data);
                var serialized = serializedStruct
                                .Replace("__sim_list__", "")
                                .Replace("_adaptor_1_adaptor_", "1")
                                .Replace("__wan_tobereplace__", "")
                                .Replace("__scc_tobereplace__", "");

                // The hash input is sn, then the cleaned data JSON, then IMEI. For sn "A1", data
                // "[]" and IMEI "35", the input is "A1[]35", and the checksum is its lowercase
                // 64-character SHA-256 hex string.
                packet.checksum = ComputeSha256Hash(TransformFn(serialized, packet.sn, IMEI));
                var postData = JsonConvert.SerializeObject(packet);
                // The same replacements applied to the data JSON are applied here, so the data
                // part of the posted body matches the text that was hashed.
                string postDataCleaned = postData
                                         .Replace("__sim_list__", "")
                                         .Replace("_adaptor_1_adaptor_", "1")
                                         .Replace("__wan_tobereplace__", "")
                                         .Replace("__scc_tobereplace__", "");

                // Stopping and restarting the System.Timers.Timer resets its 30 s count, so the
                // next keepalive comes 30 s after this post finishes.
                CS_KEEPALIVE_TIMER.Stop();
                // Waits up to 5 s; on a network or IO failure PostToServer returns "", which
                // RecvDecode treats as no change.
                var response = this.PostToServer("/rest/send_message", postDataCleaned, 5000);
                // A reply carrying "state" can switch reporting off or on for the next cycle, and
                // a reply carrying "uuid" changes the uuid sent in later info objects.
                RecvDecode(response);
                logger.Info("SendMessage:" + RecvDecode(response));
                CS_KEEPALIVE_TIMER.Start();
            }
        }
    }
}
