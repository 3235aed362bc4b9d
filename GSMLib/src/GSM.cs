/*
 * Connects a native GSM modem emulation to a managed GUI form. InitLibrary builds the form,
 * resolves the native entry points through GSMCalls.Init and applies configuration bits and stored
 * settings. After that, run_library registers managed callbacks so the native side can report
 * power, calls, SMS, DTMF, antenna and ICCID requests. Form actions such as SendSMS, MakeCall,
 * Hangup or SetSignal call back into native code, and most of them do nothing while the modem is
 * unpowered. Outgoing SMS wait in msgQueue under smsLock until the native side polls with peekSMS
 * and readSMS, and call state lives in CallStatus, which raises CallStatusChanged on every change.
 */
using Simulator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace GSMLib
{
    /// <summary>
    /// A single instance serves as both the library loader and the GUI library.
    /// </summary>
    public class GSM : GuiLibBase, ILibLoader
    {
        /// <summary>
        /// The values are bit flags, so the combined members are tested with a bitwise and. HANGUP
        /// = 1|4 = 5, so (status &amp; HANGUP) != 0 holds for HANGUP_REJECT and RTCU_HANGUP, which
        /// the code treats as idle. IN_CALL = 2|16 = 18, and CALL_RTCU = 2&lt;&lt;4 = 32.
        /// </summary>
        internal enum CallStatusEnum
        {
            None = 0,
            HANGUP_REJECT = 1,      // * Reject an incoming call*/
            RTCU_ANSWER = 2,        // * Answer an incoming call*/
            RTCU_HANGUP = 4,        // * Hang up the current call*/
            INCOMING = 8,           // Incoming call (DTMF status)
            ANSWERED = 16,          // Answer (DTMF status)
            CALL_RTCU = 2 << 4,     // Outgoing call
            IN_CALL = RTCU_ANSWER | ANSWERED,
            HANGUP = HANGUP_REJECT | RTCU_HANGUP,
        }

        internal delegate void CallStatusDelegate(CallStatusEnum status);
        /// <summary>
        /// The setter raises CallStatusChanged only when the value really differs, so assigning the
        /// current status again is silent. Subscribers run synchronously on whichever thread
        /// performs the assignment, which can be a native callback thread.
        /// </summary>
        internal CallStatusEnum CallStatus
        {
            get
            {
                return _callStatus;
            }

            set
            {
                if (_callStatus != value)
                {
                    _callStatus = value;
                    OnCallStatusChanged();
                }
            }
        }

        internal event CallStatusDelegate CallStatusChanged;

        /// <summary>
        /// The status is logged before subscribers are notified, and they receive the new value.
        /// </summary>
        private void OnCallStatusChanged()
        {
            System.Console.WriteLine("Status changed: {0}", _callStatus);
            if (CallStatusChanged != null) //если есть подписчики, то
                CallStatusChanged(_callStatus); //уведомляем о событии
        }

        /// <summary>
        /// These fields hold the delegates handed to native code. Keeping them as fields keeps them
        /// reachable, because a collected delegate would leave native code calling a freed thunk.
        /// </summary>
        GSMCalls.sim_gsmVoiceCallHandler sim_gsmVoiceCall = null;
        GSMCalls.sim_gsmPowerHandler sim_gsmPower = null;
        GSMCalls.sim_gsmMakeCallHandler sim_gsmMakeCall = null;
        GSMCalls.sim_gsmSetProviderHandler sim_gsmSetProvider = null;
        GSMCalls.sim_gsmPlayDTMFHandler sim_gsmPlayDTMF = null;
        GSMCalls.sim_gsmSendSMSHandler sim_gsmSendSMS = null;
        GSMCalls.sim_gsmPeekSMSHandler sim_gsmPeekSMS = null;
        GSMCalls.sim_gsmReadSMSHandler sim_gsmReadSMS = null;
        GSMCalls.sim_setAntenna sim_setAntenna = null;
        GSMCalls.sim_getICCID sim_getICCID = null;

        GSMCalls.sim_voicePlayHandler sim_voicePlay = null;
        GSMCalls.sim_voiceStopHandler sim_voiceStop = null;

        /// <summary>
        /// The status starts as HANGUP_REJECT, which falls in the HANGUP group, so a new call can
        /// begin right away.
        /// </summary>
        CallStatusEnum _callStatus = CallStatusEnum.HANGUP_REJECT;
        bool powered = false;
        GSMForm form;

        /// <summary>
        /// The array is indexed by zero-based card number, while the native gsm_setsimpresent uses
        /// 1-based numbers (card + 1).
        /// </summary>
        bool[] simPresent = new bool[2];
        bool dualSim = false;
        bool voiceSupport = true;

        /// <summary>
        /// This is one queued message for the firmware. Type 2 is plain text and Type 1 is PDU, and
        /// Length is the number of message bytes readSMS may copy.
        /// </summary>
        struct SMSData
        {
            public byte[] Number;
            public byte[] Message;
            public int Length;
            public int Type;
        }

        /// <summary>
        /// ToString gives output such as "SMS 09:05:30 -&gt; [555]:hi".
        /// </summary>
        internal struct SMSMessage
        {
            public TimeSpan time;
            public string number;
            public string message;

            public override string ToString()
            {
                return string.Format("SMS {2} -> [{0}]:{1}", number, message, time.ToString(@"hh\:mm\:ss"));
            }
        }

        /// <summary>
        /// Only the first len bytes of data belong to the message.
        /// </summary>
        internal struct PDUMessage
        {
            public TimeSpan time;
            public string number;
            public byte[] data;
            public int len;
            public byte dcs;

            /// <summary>
            /// Each byte becomes two uppercase hex digits followed by a space, so data {0x0A, 0xFF}
            /// with len 2 gives "0A FF ".
            /// </summary>
            string dataToHex()
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < len; i++)
                {
                    sb.Append(data[i].ToString("X2"));
                    sb.Append(" ");
                }
                return sb.ToString();
            }

            public override string ToString()
            {
                // The DCS is printed as two hex digits, so a dcs of 8 shows as "0x08".
                return string.Format("PDU {4} -> [{0}][Len={1}, DCS=0x{2:X2}]:{3}", number, len, dcs, dataToHex(), time.ToString(@"hh\:mm\:ss"));
            }
        }

        /// <summary>
        /// Messages leave this queue in FIFO order. The form thread enqueues and native callbacks
        /// peek and dequeue, so every access goes through smsLock.
        /// </summary>
        Queue<SMSData> msgQueue = new Queue<SMSData>();
        object smsLock = new object();

        public GSM()
        {
            this.IntId = 0x09;
            this.Bus = "gsm";
            this.LibName = "gsm";
        }

        /// <summary>
        /// Only index 0 yields an instance, and every other index returns null.
        /// </summary>
        public GuiLib GetInstance(ushort config, int idx)
        {
            return (idx == 0) ? this : null;
        }

        /// <summary>
        /// Config bits select the features: 0x02 turns on voice, 0x04 shows the antenna and 0x08
        /// turns on dual SIM. For example, config 0x0A enables voice and dual SIM and hides the
        /// antenna. GSMCalls.Init has to run before gsm_available_network is called a few lines
        /// later.
        /// </summary>
        public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new GSMForm(this);
            AddGUIForm(form);

            GSMCalls.Init();

            voiceSupport = (config & 0x02) == 0 ? false : true;
            dualSim = (config & 0x08) == 0 ? false : true;

            form.SetDualSim(dualSim);
            form.SetVoiceSupport(voiceSupport);
            form.ShowAntenna((config & 0x04) == 0 ? false : true);
            form.SetNetworkTypes(GSMCalls.gsm_available_network());

            string s;
            if (settings.TryGetValue("callerID", out s))
            {
                form.SetCallerID(s);
            }

            if (settings.TryGetValue("defaultPhoneNumber", out s))
            {
                form.SetDefaultPhoneNumber(s);
            }

            // The loop handles two SIM slots and reads the keys ICCID0/ICCID1 and
            // SIM0_present/SIM1_present.
            for (int i = 0; i < 2; i++)
            {
                string iccid = "123456789012345";
                    
                // TryGetValue overwrites iccid even when the key is missing, so the initial
                // value is never used; the form is only told an ICCID when the setting exists.
                if (settings.TryGetValue("ICCID" + i, out iccid))
                {
                    form.SetICCID(i, iccid);
                }

                if (settings.TryGetValue(String.Format("SIM{0}_present", i), out s))
                {
                    // bool.TryParse writes false when it fails, so an unparsable setting marks the
                    // SIM as absent.
                    bool.TryParse(s, out simPresent[i]);
                    form.SetSIMPresent(i, simPresent[i]);
                }
            }           

            // These subscriptions tie emulator start, stop and library events to this instance.
            manager.LibraryEvent += new LibraryEventHandler(this.LibraryEvent);
            manager.EmuStopping += new Action(manager_EmuStopping);
            manager.EmuRunning += new Action(manager_EmuRunning);
            manager.SetWakeSourceAvailable(WakeSources.PM_GSM, true);

            return base.InitLibrary(config, settings, manager);
        }

        /// <summary>
        /// SIM presence is sent to native code here because the emulator has to be running for it
        /// to take effect. Card 1 is always sent and card 2 only in dual-SIM mode.
        /// </summary>
        void manager_EmuRunning()
        {
            GSMCalls.gsm_setsimpresent(1, simPresent[0] ? 1 : 0);
            if (dualSim)
            {
                GSMCalls.gsm_setsimpresent(2, simPresent[1] ? 1 : 0);
            }
            // The modem was powered before the firmware knew the SIMs: the SIM in use shows now.
            form.Powered = powered;

            // The network type saved by manager_EmuStopping is restored here. For example, "3"
            // leads to gsm_set_network(3), while "300" does not parse as a byte and nothing is
            // sent.
            string s = null;
            if (storedSettings.TryGetValue("networkType", out s))
            {
                byte network;
                if (byte.TryParse(s, out network))
                {
                    GSMCalls.gsm_set_network(network);
                }
            }
        }

        /// <summary>
        /// The network type is saved first, while the native side can still report it, and the
        /// modem is then powered off. The explicit HANGUP_REJECT afterwards covers a call left in
        /// RTCU_HANGUP, which gsmPower does not reset.
        /// </summary>
        void manager_EmuStopping()
        {
            // The value is written with the current culture and read back with byte.TryParse,
            // which also uses the current culture.
            storedSettings["networkType"] = GSMCalls.gsm_get_network().ToString(CultureInfo.CurrentCulture);
            gsmPower(0);
            CallStatus = CallStatusEnum.HANGUP_REJECT;
            form.SetAutoSend(false);
        }

        /// <summary>
        /// GSMCalls.Clear nulls every native entry point, so GSMCalls.Init has to run again before
        /// any of them can be used.
        /// </summary>
        public override void StopLibrary()
        {
            base.StopLibrary();
            form.SetAutoSend(false);
            GSMCalls.Clear();
        }

        /// <summary>
        /// EV_STOP only resets local state and the form. It makes no native calls.
        /// </summary>
        private void LibraryEvent(LibraryEvents ev, int arg)
        {
            if (ev == LibraryEvents.EV_STOP)
            {
                powered = false;
                CallStatus = CallStatusEnum.HANGUP_REJECT;
                form.SetAutoSend(false);
            }
        }

        /// <summary>
        /// Each handler is wrapped in a Cdecl delegate and passed to native code. InitLibrary must
        /// have run first so that sim_gsmSetupCB is resolved.
        /// </summary>
        public override int run_library()
        {
            this.sim_gsmVoiceCall = new GSMCalls.sim_gsmVoiceCallHandler(gsmVoiceAnswer);
            this.sim_gsmPower = new GSMCalls.sim_gsmPowerHandler(gsmPower);
            this.sim_gsmMakeCall = new GSMCalls.sim_gsmMakeCallHandler(IncomingCall);
            this.sim_gsmSetProvider = new GSMCalls.sim_gsmSetProviderHandler(gsmSetProvider);
            this.sim_gsmPlayDTMF = new GSMCalls.sim_gsmPlayDTMFHandler(PlayDTMF);
            this.sim_gsmSendSMS = new GSMCalls.sim_gsmSendSMSHandler(gsmSendSMS);
            this.sim_gsmPeekSMS = new GSMCalls.sim_gsmPeekSMSHandler(peekSMS);
            this.sim_gsmReadSMS = new GSMCalls.sim_gsmReadSMSHandler(readSMS);
            this.sim_setAntenna = new GSMCalls.sim_setAntenna(setAntenna);
            this.sim_getICCID = new GSMCalls.sim_getICCID(getICCID);

            this.sim_voicePlay = new GSMCalls.sim_voicePlayHandler(playVoice);
            this.sim_voiceStop = new GSMCalls.sim_voiceStopHandler(stopVoice);

            // The argument order must match the DelegateDefines.sim_gsmSetupCB signature, because
            // native code tells the callbacks apart only by position.
            GSMCalls.sim_gsmSetupCB(
                sim_gsmPower,
                sim_gsmSendSMS,
                sim_gsmVoiceCall,
                sim_gsmMakeCall,
                sim_gsmSetProvider,
                sim_gsmPlayDTMF,
                sim_gsmPeekSMS,
                sim_gsmReadSMS,
                sim_setAntenna,
                sim_getICCID);

            // Auto-send is turned on only once the callbacks are registered.
            form.SetAutoSend(true);

            return 0;
        }

        /// <summary>
        /// Any nonzero power value counts as on. Power-up refreshes the form, and power-down ends
        /// any call that is not already idle. For example, RTCU_ANSWER (2) &amp; HANGUP (5) = 0, so
        /// the status is reset, while RTCU_HANGUP (4) &amp; 5 = 4 leaves it as is.
        /// </summary>
        private void gsmPower(byte power)
        {
            System.Console.WriteLine("GSM POWER: " + power);
            powered = (power == 0) ? false : true;
            form.Powered = powered;
            if (powered)
            {
                form.UpdateData();
            }
            else
            {
                if ((CallStatus & CallStatusEnum.HANGUP) == 0)
                {
                    CallStatus = CallStatusEnum.HANGUP_REJECT;
                }
            }
        }

        /// <summary>
        /// This only stores the number in the settings, under the key that InitLibrary reads back.
        /// </summary>
        public void SetDefaultPhoneNumber(string number)
        {
            storedSettings["defaultPhoneNumber"] = number;
        }

        public void SetCallerID(string number)
        {
            storedSettings["callerID"] = number;
        }

        /// <summary>
        /// An antenna value of 1 maps to false, and every other value maps to true.
        /// </summary>
        private void setAntenna(byte antenna)
        {
            form.SetAntenna(antenna != 1);
        }

        public void SetICCID(byte card, string iccid)
        {
            System.Console.WriteLine("Set ICCID: {0} => {1}", card, iccid);
            // The key is "ICCID" followed by the card number, such as "ICCID0", which matches the
            // key InitLibrary reads.
            storedSettings["ICCID" + card] = iccid;
        }

        /// <summary>
        /// -1 means unpowered. Otherwise the native byte is returned widened to int.
        /// </summary>
        internal int GetSelectedSIM()
        {
            if (powered)
            {
                return GSMCalls.gsm_get_selected_sim();
            }
            else
                return -1;
        }

        private void gsmSetProvider(int provider)
        {
            System.Console.WriteLine("Set provider " + provider);
            form.SetProvider(provider);
        }

        /// <summary>
        /// This is ignored while unpowered, like SetSignal, SetProvider and SetAvailableNetworks.
        /// </summary>
        public void SetStatus(int status)
        {
            if (!powered)
                return;

            GSMCalls.gsm_setstatus(status);
        }

        public void SetSignal(int signal)
        {
            if (!powered)
                return;

            GSMCalls.gsm_setsignal(signal);
        }

        /// <summary>
        /// Unlike the neighbouring setters, this one forwards the cell data even when the modem is
        /// unpowered.
        /// </summary>
        public void SetMast(ushort cellid, ushort lac)
        {
            GSMCalls.gsm_setmastinfo(cellid, lac);
        }

        /// <summary>
        /// card is zero-based and must be 0 or 1 to index simPresent. The native call receives card
        /// + 1.
        /// </summary>
        public void SetSimPresent(int card, bool present)
        {
            if (storedSettings != null)
            {
                storedSettings[String.Format("SIM{0}_present", card)] = present.ToString();
            }
            simPresent[card] = present;
            GSMCalls.gsm_setsimpresent(card + 1, present ? 1 : 0);
        }

        public void SetProvider(int provider)
        {
            if (!powered)
                return;

            GSMCalls.gsm_setprovider(provider);
        }

        public void SetAvailableNetworks(byte mask)
        {
            if (!powered)
                return;

            GSMCalls.gsm_set_available_network(mask);
        }

        /// <summary>
        /// mode comes from native code and is 1-based, so mode - 1 selects the form's zero-based
        /// SIM slot. The same steps are applied to the ICCID and then to the IMSI.
        /// </summary>
        private void getICCID(int mode, IntPtr iccidPtr, IntPtr imsiPtr)
        {
            // Get ICCID
            string s = form.GetICCID(mode - 1);

            // Truncate to 15 digits
            if (s.Length > 15)
            {
                // Only the rightmost 15 characters are kept, so a 19-character string loses its
                // first 4.
                s = s.Substring(s.Length - 15);
            }

            // Convert to bytes
            byte[] arr = Common.StringToArr(s, Encoding.ASCII, 15);

            // Copy to unmanaged memory
            Marshal.Copy(arr, 0, iccidPtr, arr.Length);


            // Get IMSI
            s = form.GetIMSI(mode - 1);

            // Truncate to 15 digits
            if (s.Length > 15)
            {
                s = s.Substring(s.Length - 15);
            }

            // Convert to bytes
            arr = Common.StringToArr(s, Encoding.ASCII, 15);

            // Copy to unmanaged memory
            Marshal.Copy(arr, 0, imsiPtr, arr.Length);
        }

        // INTERNAL
        private void gsmSendSMS(string number, IntPtr message, byte msglen, byte dcs)
        {
            // Messages that arrive while unpowered are dropped. A nonzero msglen marks a binary
            // PDU of exactly msglen bytes, and zero marks a zero-terminated text.
            if (!powered)
                return;

            byte[] bytes;

            if (msglen > 0)
            {
                System.Console.WriteLine("PDU received from {0}", number);

                bytes = new byte[msglen];
                Marshal.Copy(message, bytes, 0, msglen);

                form.AddPDU(number, bytes, msglen, dcs);
            }
            else
            {
                bytes = new byte[160];

                int i = 0;
                byte b;
                // The text is read until the first zero byte or 160 bytes. For example, "Hi\0"
                // stops with i = 2 and decodes to "Hi".
                while (i < 160)
                {
                    b = Marshal.ReadByte(message, i);
                    if (b == 0)
                        break;
                    bytes[i++] = b;
                }
                // The system default ANSI code page decodes the text, which matches
                // Encoding.Default in SendSMS.
                string msg = Encoding.Default.GetString(bytes, 0, i);

                System.Console.WriteLine("SMS from {0} received: {1}", number, msg);

                form.AddSMS(number, msg);
            }
        }

        /// <summary>
        /// This returns the head message's Type without removing it: 0 for an empty queue, 1 for
        /// PDU and 2 for text.
        /// </summary>
        private int peekSMS()
        {
            lock (smsLock)
            {
                if (msgQueue.Count > 0)
                {
                    return msgQueue.Peek().Type;
                }
            }
            return 0;
        }

        /// <summary>
        /// The message is dequeued under the lock, but the copying is done outside it. The return
        /// value is the Type, with 0 meaning nothing was read, and length is set only for PDUs.
        /// </summary>
        private int readSMS(IntPtr number, IntPtr message, out int length)
        {
            SMSData sms;

            lock (smsLock)
            {
                if (msgQueue.Count == 0)
                {
                    length = 0;
                    return 0;
                }

                sms = msgQueue.Dequeue();
            }


            // The pending-count refresh is posted to the form asynchronously, so the native caller
            // is not blocked.
            form.BeginInvoke(new Action(UpdatePending));

            // At most 21 number bytes are copied, so a 25-byte number loses its last 4 bytes.
            Marshal.Copy(
                sms.Number, 
                0, 
                number,
                sms.Number.Length > 21 ? 21 : sms.Number.Length
            );

            // At most 161 message bytes are copied.
            int msglen = sms.Length > 161 ? 161: sms.Length;

            Marshal.Copy(
                sms.Message,
                0,
                message,
                msglen
            );

            if (sms.Type == 1)
                length = msglen;
            else 
                length = 0;

            return sms.Type;
        }

        /// <summary>
        /// This queues a text message, always returns 0, and raises a PM_ISR_GSM power event so the
        /// firmware is notified while it may be sleeping.
        /// </summary>
        public int SendSMS(string number, string message)
        {
            SMSData sms = new SMSData();
            byte[] numberBytes = Common.StringToArr(number, Encoding.ASCII);
            byte[] text = Common.StringToArr(message, Encoding.Default, 160);

            sms.Number = numberBytes;
            sms.Length = text.Length;
            sms.Message = text;
            sms.Type = 2;

            lock (smsLock)
            {
                msgQueue.Enqueue(sms);
            }

            storedManager.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_GSM, 0, 0);

            this.form.BeginInvoke(new Action(UpdatePending));

            return 0;
        }

        /// <summary>
        /// The caller's array is queued by reference, not copied, and Length is capped at 161. For
        /// example, len 200 queues 161 bytes.
        /// </summary>
        public int SendPDU(string number, byte[] data, int len)
        {
            SMSData sms = new SMSData();

            sms.Number = Common.StringToArr(number, Encoding.ASCII);
            sms.Length = len > 161 ? 161 : len;
            sms.Message = data;
            sms.Type = 1;

            lock (smsLock)
            {
                msgQueue.Enqueue(sms);
            }

            this.form.BeginInvoke(new Action(UpdatePending));

            return 0;
        }

        /// <summary>
        /// The count is read under the lock, and the form is updated after the lock is released.
        /// </summary>
        private void UpdatePending()
        {
            int count;

            lock (smsLock)
            {
                count = msgQueue.Count;
            }

            this.form.UpdatePending(count);
        }

        /// <summary>
        /// This discards every queued message and then refreshes the pending count.
        /// </summary>
        public void ClearPending()
        {
            lock (smsLock)
            {
                msgQueue.Clear();
            }
            this.form.BeginInvoke(new Action(UpdatePending));
        }

        /// <summary>
        /// The firmware's answer decision is applied here: nonzero gives RTCU_ANSWER and zero gives
        /// RTCU_HANGUP.
        /// </summary>
        private void gsmVoiceAnswer(int accept)
        {
            if (!powered)
                return;

            System.Console.WriteLine("Call accept: " + accept);
            if (accept != 0)
            {
                CallStatus = CallStatusEnum.RTCU_ANSWER;
            }
            else
            {
                CallStatus = CallStatusEnum.RTCU_HANGUP;
            }
        }

        /// <summary>
        /// This is a call placed by the firmware, shown on the form as incoming. It is accepted
        /// only when the line is idle (in the HANGUP group) and ignored otherwise.
        /// </summary>
        private void IncomingCall(string number, byte CLIR)
        {
            if (!powered)
                return;

            System.Console.WriteLine("CALL " + number);
            if ((CallStatus & CallStatusEnum.HANGUP) != 0)
            {
                CallStatus = CallStatusEnum.INCOMING;
                form.IncomingCall(number);
            }
        }

        /// <summary>
        /// The form accepts a pending INCOMING call, or starts a call toward the firmware when
        /// idle. It returns -1 when unpowered or busy, and otherwise 0 or the native result.
        /// </summary>
        public int MakeCall(string callerId)
        {
            if (!powered)
                return -1;

            if (CallStatus == CallStatusEnum.INCOMING)
            {
                GSMCalls.gsm_accept_call(1);
                CallStatus = CallStatusEnum.RTCU_ANSWER;
                return 0;
            }
            else if ((CallStatus & CallStatusEnum.HANGUP) != 0)
            {
                // The caller ID goes into a 21-byte unmanaged buffer, which is freed as soon as
                // gsmInjectCall returns.
                byte[] cid = Common.StringToArr(callerId, Encoding.ASCII, 20);
                IntPtr str = Marshal.AllocHGlobal(21);
                Marshal.Copy(cid, 0, str, cid.Length > 21 ? 21 : cid.Length);
                int res = GSMCalls.gsmInjectCall(str);
                if (res == 0)
                {
                    // The status moves to CALL_RTCU only when native code accepted the injection
                    // with 0.
                    CallStatus = CallStatusEnum.CALL_RTCU;
                }
                Marshal.FreeHGlobal(str);

                return res;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// This ends an INCOMING call, a CALL_RTCU call, or any status with the RTCU_ANSWER or
        /// ANSWERED bit. For example, ANSWERED (16) &amp; IN_CALL (18) = 16 ends the call, while
        /// RTCU_HANGUP (4) returns -1.
        /// </summary>
        public int Hangup()
        {
            if (!powered)
                return -1;

            if (CallStatus == CallStatusEnum.INCOMING)
            {
                GSMCalls.gsm_accept_call(0);
                CallStatus = CallStatusEnum.HANGUP_REJECT;
                return 0;
            }
            if (CallStatus == CallStatusEnum.CALL_RTCU)
            {
                GSMCalls.gsm_accept_call(0);
                CallStatus = CallStatusEnum.HANGUP_REJECT;
                return 0;
            }
            else if ((CallStatus & CallStatusEnum.IN_CALL) != 0)
            {
                GSMCalls.gsm_accept_call(0);
                CallStatus = CallStatusEnum.HANGUP_REJECT;
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// A tone reported by the firmware is passed on to the form.
        /// </summary>
        private void PlayDTMF(int dtmf)
        {
            if (!powered)
                return;

            System.Console.WriteLine("DTMF: " + dtmf);
            form.PlayDTMF(dtmf);
        }

        /// <summary>
        /// A key pressed on the form is sent to the firmware as a DTMF tone.
        /// </summary>
        public void SendDTMF(int key)
        {
            if (!powered)
                return;

            GSMCalls.gsm_send_dtmf(key);
        }

        /// <summary>
        /// This only logs the file name and reports success with 0.
        /// </summary>
        int playVoice(string file)
        {
            System.Console.WriteLine("Play " + file);
            return 0;
        }

        int stopVoice()
        {
            System.Console.WriteLine("Stop voice");
            return 0;
        }

        /// <summary>
        /// This class holds the native exports, resolved by name through Common.FindFunction. The
        /// static fields are shared by the process and are set by Init and nulled by Clear.
        /// </summary>
        private class GSMCalls
        {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true)]
            public delegate int sim_voicePlayHandler([MarshalAs(UnmanagedType.LPStr), In]string filename);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int sim_voiceStopHandler();

            /// <summary>
            /// These are signatures of native functions that managed code calls.
            /// </summary>
            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void sim_gsmSetupCB(sim_gsmPowerHandler gsmPwr, sim_gsmSendSMSHandler gsmSendSms, sim_gsmVoiceCallHandler gsmV, sim_gsmMakeCallHandler gsmC, sim_gsmSetProviderHandler gsmGetP, sim_gsmPlayDTMFHandler gsmD, sim_gsmPeekSMSHandler smsP, sim_gsmReadSMSHandler smsR, sim_setAntenna setA, sim_getICCID getI);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_accept_call(int accept);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int gsm_available_network();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate byte gsm_get_network();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate byte gsm_get_selected_sim();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_send_dtmf(int key);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_set_available_network(int mask);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_set_network(byte network);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_setmastinfo(ushort cellid, ushort lac);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_setprovider(int plmn);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_setsignal(int level);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_setsimpresent(int mode, int present);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void gsm_setstatus(int status);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void sim_voiceSetupCB(sim_voicePlayHandler voiceP, sim_voiceStopHandler voiceS);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int gsmInjectCall(IntPtr callerid);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate byte gsmHangup();

            }

            /// <summary>
            /// These are signatures of callbacks that native code invokes in managed code. Each
            /// uses Cdecl, and string parameters are marshalled as ANSI LPStr.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_gsmVoiceCallHandler(int accept);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_gsmPowerHandler(byte power);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_gsmMakeCallHandler([MarshalAs(UnmanagedType.LPStr)]string number, byte CLIR);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_gsmSetProviderHandler(int plmn);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_gsmPlayDTMFHandler(int dtmf);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_gsmSendSMSHandler([MarshalAs(UnmanagedType.LPStr)] string number, IntPtr message, byte msglen, byte dcs);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int sim_gsmPeekSMSHandler();

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int sim_gsmReadSMSHandler(IntPtr number, IntPtr message, out int length);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_setAntenna(byte antenna);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void sim_getICCID(int mode, IntPtr iccid, IntPtr imsi);

            public static DelegateDefines.sim_gsmSetupCB sim_gsmSetupCB;
            public static DelegateDefines.gsm_setsimpresent gsm_setsimpresent;
            public static DelegateDefines.gsm_setprovider gsm_setprovider;
            public static DelegateDefines.gsm_setstatus gsm_setstatus;
            public static DelegateDefines.gsm_setmastinfo gsm_setmastinfo;
            public static DelegateDefines.gsm_setsignal gsm_setsignal;
            public static DelegateDefines.gsm_accept_call gsm_accept_call;
            public static DelegateDefines.gsm_send_dtmf gsm_send_dtmf;
            public static DelegateDefines.gsmInjectCall gsmInjectCall;
            public static DelegateDefines.gsmHangup gsmHangup;
            public static DelegateDefines.gsm_get_selected_sim gsm_get_selected_sim;
            public static DelegateDefines.gsm_set_network gsm_set_network;
            public static DelegateDefines.gsm_get_network gsm_get_network;
            public static DelegateDefines.gsm_available_network gsm_available_network;
            public static DelegateDefines.gsm_set_available_network gsm_set_available_network;

            public static void Init()
            {
                // Some field names differ from their export names: sim_gsmSetupCB resolves
                // "gsm_register_calls" and gsmInjectCall resolves "gsm_inject_call".
                sim_gsmSetupCB = Common.FindFunction<DelegateDefines.sim_gsmSetupCB>("gsm_register_calls");
                gsm_setsimpresent = Common.FindFunction<DelegateDefines.gsm_setsimpresent>("gsm_setsimpresent");
                gsm_setprovider = Common.FindFunction<DelegateDefines.gsm_setprovider>("gsm_setprovider");
                gsm_setstatus = Common.FindFunction<DelegateDefines.gsm_setstatus>("gsm_setstatus");
                gsm_setmastinfo = Common.FindFunction<DelegateDefines.gsm_setmastinfo>("gsm_setmastinfo");
                gsm_setsignal = Common.FindFunction<DelegateDefines.gsm_setsignal>("gsm_setsignal");
                gsm_accept_call = Common.FindFunction<DelegateDefines.gsm_accept_call>("gsm_accept_call");
                gsm_send_dtmf = Common.FindFunction<DelegateDefines.gsm_send_dtmf>("gsm_send_dtmf");
                gsmInjectCall = Common.FindFunction<DelegateDefines.gsmInjectCall>("gsm_inject_call");
                gsmHangup = Common.FindFunction<DelegateDefines.gsmHangup>("gsmHangup");
                gsm_get_selected_sim = Common.FindFunction<DelegateDefines.gsm_get_selected_sim>("gsm_get_selected_sim");
                gsm_set_network = Common.FindFunction<DelegateDefines.gsm_set_network>("gsm_set_network");
                gsm_get_network = Common.FindFunction<DelegateDefines.gsm_get_network>("gsm_get_network");
                gsm_available_network = Common.FindFunction<DelegateDefines.gsm_available_network>("gsm_available_network");
                gsm_set_available_network = Common.FindFunction<DelegateDefines.gsm_set_available_network>("gsm_set_available_network");


            }

            public static void Clear()
            {
                sim_gsmSetupCB = null;
                gsm_setsimpresent = null;
                gsm_setprovider = null;
                gsm_setstatus = null;
                gsm_setmastinfo = null;
                gsm_setsignal = null;
                gsm_accept_call = null;
                gsm_send_dtmf = null;
                gsmInjectCall = null;
                gsmHangup = null;
                gsm_get_selected_sim = null;
                gsm_set_network = null;
                gsm_get_network = null;
                gsm_available_network = null;
                gsm_set_available_network = null;
            }
        }
    }
}
