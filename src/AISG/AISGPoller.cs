using System;
using System.Collections.Generic;
using System.Linq;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Single shared poller. A timer tick queues a "poll" task on the shared thread pool, and the
    /// pool's worker calls poll() on this instance.
    /// </summary>
    class AISGPoller
    {

        private static AISGPoller sharedInstance = new AISGPoller(); // Static reference to the instance of the object
        private System.Threading.Timer timer;
        private volatile bool _isBusy;

        /// <summary>
        /// Function to get a reference to the static instance of the AISGPoller
        /// </summary>
        /// <returns>Reference ot the instance of the AISGPoller</returns>
        public static AISGPoller getSharedInstance()
        {
            return sharedInstance;
        }

        /// <summary>
        /// Given a device, this function will post a poll message for the device
        /// </summary>
        /// <param name="device">device for which poll message needs to be sent</param>
        /// <returns>0 - success; 1 - failure</returns>
        public int pollDevice(Device device)
        {
            /// Check if the device is not responding or busy
            /// if so return immediately
            if (device.NotResponding || device.Busy)
            {
                return 1;
            }

            /// Prepare a poll message and send it to the device
            AISGComm.msg_out.address = device.Address;
            AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame; /// S - Frame
            AISGComm.msg_out.ackNo = device.AckNo;
            AISGComm.msg_out.seqNo = device.SeqNo;
            AISGComm.msg_out.pf = 1; // Poll/Final Bit
            AISGComm.msg_out.parameters = new AISGComm.Identifier(); /// No Parameters - known as Null ID or null information

            // Each attempt waits up to 250 ms for a reply, so a silent device costs about 750 ms
            // before it is marked not responding.
            int retries = 3; // Maximum number of retries

            while (retries > 0)
            {
                AISGComm.SendMsgWithTimeOut(250);


                // A reply that arrives garbled counts as a failed attempt and is retried, just
                // like no reply at all.
                if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
                {
                    // Only an S-frame reply carries the alarm report decoded below.
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                    {
                        /// If we got response to poll S Frame - check if this is the poll response
                        /// 
                        int res = AISGComm.decodeMsgIn(device);

                        // Result bit 32 and bit 16 both advance the receive counter, modulo 8. For
                        // example, 7 becomes 0. Only bit 16 carries alarm data to process.
                        if (AISGComm.CheckErrorInDecodeMsgInResult(res, AISGComm.decodeMsgInSuccess))
                        {
                            device.AckNo = (byte)((device.AckNo + 1) % 8);
                        }
                        else if (AISGComm.CheckErrorInDecodeMsgInResult(res, AISGComm.decodeMsgInBusy))
                        {
                            device.AckNo = (byte)((device.AckNo + 1) % 8);

                            // A payload of one byte or less holds no failure/state pair, so it is
                            // ignored.
                            if (AISGComm.msg_in.payload.Length > 1)
                            {
                                int subunit_id = 1;
                                int idx = 0;
                                int payload_len = 2;

                                // For multi-antenna and mast amplifier devices the first byte
                                // names the subunit, so pairs start at index 1. The minimum length
                                // is then 3 bytes instead of 2.
                                if (device.GetType() == typeof(MRETDevice) || device.GetType() == typeof(TMADevice))
                                {
                                    // Interpret first payload byte as subunit ID
                                    // Need to consider subunit ID with alarm and alarm clear notification
                                    subunit_id = AISGComm.msg_in.payload[0];
                                    idx = 1;
                                    payload_len = 3;
                                }

                                // A subunit ID of 0, or one above the subunit count, is dropped so
                                // that Subunits[subunit_id - 1] stays in range. If the device type
                                // is unknown the count is 0, so nothing is processed.
                                bool subunitKnown = subunit_id >= 1 && subunit_id <= getSubunitCount(device);
                                
                                // Payload is read as (failure code, state) pairs. The check i + 1
                                // < Length drops a trailing odd byte.
                                for (int i = idx ; subunitKnown && i + 1 < AISGComm.msg_in.payload.Length ; i+=2)
                                {
                                    
                                    byte failure = AISGComm.msg_in.payload[i];
                                    
                                    if (AISGComm.msg_in.payload.Length < payload_len)
                                        break;

                                    // Add the failures to the device failure list
                                    // Check for the alarm clear payload
                                    if (AISGComm.msg_in.payload[i+1] == 0x01)
                                    {
                                        if (device.GetType() == typeof(SRETDevice))
                                        {
                                            if (!((SRETDevice)device).Subunits[subunit_id - 1].alarms.Contains(failure))
                                            {
                                                ((SRETDevice)device).Subunits[subunit_id - 1].alarms.Add(failure);
                                            }
                                        }
                                        else if (device.GetType() == typeof(MRETDevice))
                                        {
                                            if (!((MRETDevice)device).Subunits[subunit_id - 1].alarms.Contains(failure))
                                            {
                                                ((MRETDevice)device).Subunits[subunit_id - 1].alarms.Add(failure);
                                            }
                                        }
                                        else if (device.GetType() == typeof(TMADevice))
                                        {
                                            if (!((TMADevice)device).Subunits[subunit_id - 1].alarms.Contains(failure))
                                            {
                                                ((TMADevice)device).Subunits[subunit_id - 1].alarms.Add(failure);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (device.GetType() == typeof(SRETDevice))
                                        {
                                            if (((SRETDevice)device).Subunits[subunit_id - 1].alarms.Contains(failure))
                                            {
                                                ((SRETDevice)device).Subunits[subunit_id - 1].alarms.Remove(failure);
                                            }
                                        }
                                        else if (device.GetType() == typeof(MRETDevice))
                                        {
                                            if (((MRETDevice)device).Subunits[subunit_id - 1].alarms.Contains(failure))
                                            {
                                                ((MRETDevice)device).Subunits[subunit_id - 1].alarms.Remove(failure);
                                            }
                                        }
                                        else if (device.GetType() == typeof(TMADevice))
                                        {
                                            if (((TMADevice)device).Subunits[subunit_id - 1].alarms.Contains(failure))
                                            {
                                                ((TMADevice)device).Subunits[subunit_id - 1].alarms.Remove(failure);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Bits 1 and 2 are checked on every S-frame reply, whatever bits 16 and 32
                        // said.
                        if (AISGComm.CheckErrorInDecodeMsgInResult(res, 1))
                        {
                            // Log: Device Date Time Inconsistent
                            CSLog.Output.WriteLine(TestMessages.STR_MSG_POLL_DEVICE_DATE_TIME_INCONSISTENT);
                        }

                        // After a link reset the device is re-established with SNRM before polling
                        // continues.
                        if (AISGComm.CheckErrorInDecodeMsgInResult(res, AISGComm.decodeMsgInFrameReject))
                        {
                            // Log: Device Link Reset
                            CSLog.Output.WriteLine(TestMessages.STR_MSG_POLL_DEVICE_LINK_RESET);
                            device.SNRM();
                            // Log: Device Reconnected
                            CSLog.Output.WriteLine(TestMessages.STR_MSG_POLL_DEVICE_RECONNECTED);
                        }
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame)
                    {
                        /// If we got response to poll I Frame - check if this is the poll response
                        if (device.syncSeqNo(AISGComm.msg_in.ackNo) != 0)
                        {
                            // Log: Device is no more connected
                            CSLog.Output.WriteLine(TestMessages.STR_MSG_POLL_DEVICE_DISCONNECTED + device.UniqueID);
                            // Send SNRM again
                            device.SNRM();
                            CSLog.Output.WriteLine(TestMessages.STR_MSG_POLL_DEVICE_RECONNECTED);
                        }

                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        device.Disconnected = true;
                        CSLog.Output.WriteLine(TestMessages.STR_MSG_POLL_DEVICE_DISCONNECTED);
                    }
                    // Any readable reply ends the retry loop. retries stays above 0, so the device
                    // is treated as having responded.
                    break;
                }
                retries--;
            }

            /// If no response is obtained from the device
            /// mark the device as not responding
            if (retries == 0)
            {
                device.NotResponding = true;
                return 1;
            }

            // The stopwatch restarts only on a reply, so the 40 s interval in poll() counts from
            // the last successful exchange.
            device.PollStopWatch.Restart();
            return 0;
        }

        /// <summary>
        /// The exact type must match, so subclasses of these device types get a count of 0.
        /// </summary>
        private static int getSubunitCount(Device device)
        {
            if (device.GetType() == typeof(SRETDevice))
                return ((SRETDevice)device).Subunits.Count();
            if (device.GetType() == typeof(MRETDevice))
                return ((MRETDevice)device).Subunits.Count();
            if (device.GetType() == typeof(TMADevice))
                return ((TMADevice)device).Subunits.Count();
            return 0;
        }

        /// <summary>
        /// Gateway function which iterates over all connected devicesm and sends a poll message to each device
        /// </summary>
        /// <param name="args">arguements</param>
        public void poll(List<object> args)
        {
            _isBusy = true;
            // Each device is polled at most once every 40000 ms. The pass itself runs about every
            // 6 s, driven by the timer. A pass that throws still clears _isBusy, so stop() returns.
            try
            {
                foreach (Device device in DeviceTable.Devices)
                {
                    long pollcheck = device.PollStopWatch.ElapsedMilliseconds;

                    // Poll the device if required
                    if (pollcheck >= 40000)
                    {
                        // Skip the devices which are not responding
                        if (device.NotResponding == false && device.Busy == false)
                        {
                            pollDevice(device);
                        }
                        // The stopwatch restarts even for skipped or failed devices, so they are
                        // not checked again for 40 s.
                        device.PollStopWatch.Restart();
                    }
                }
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Callback function for C# .Net timer thread
        /// </summary>
        /// <param name="state">state</param>
        private void timer_Tick(object state)
        {
            AISGTask task = new AISGTask();
            task.ClassName = typeof(AISGPoller);
            task.MethodName = "poll";
            task.Args = null;
            AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
            lock (this)
            {
                if (timer != null)
                {
                    // A one-shot timer re-armed after each tick keeps ticks from overlapping. Once
                    // stop() has disposed and cleared the timer, a tick no longer re-arms it.
                    timer.Change(6000, System.Threading.Timeout.Infinite);
                }
            }
        }


        /// <summary>
        /// Function to start the poller - this function sets up the timer
        /// </summary>
        public void run()
        {
            if (timer == null)
            {
                // The first tick fires after 6 s. A period of Infinite makes the timer one-shot,
                // so timer_Tick re-arms it each time.
                timer = new System.Threading.Timer(new System.Threading.TimerCallback(timer_Tick), null, 6000, System.Threading.Timeout.Infinite);
            }
        }
        
        /// <summary>
        /// Function to stop the poller
        /// It disposes the timer, so no armed tick fires, and sets it to null
        /// </summary>
        public void stop()
        {
            // Waits for any poll pass in progress to finish before clearing the timer.
            while(_isBusy)
            {
                Utils.sleep(10);
            }

            lock (this)
            {
                if (timer != null)
                    timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Function to check if the poller is running
        /// </summary>
        /// <returns>true - if AISGPoller is running; false - otherwise</returns>
        public bool IsRunning()
        {
            return (this.timer != null);
        }

        /// <summary>
        /// Default constructor of the class
        /// </summary>
        public AISGPoller()
        {
            timer = null;
            _isBusy = false;
        }
    }
}
