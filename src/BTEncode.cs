/*
 * Finds, connects to and reads from a paired Bluetooth loader device, then turns its packets into
 * remote serial numbers shown on screen. enabeBluetooth turns the adapter on if needed and starts
 * a one-shot timer. The timer's handler, DoBTCheck, picks the bonded device whose name contains
 * "btloader", or shows a picker list when several match; a tap on that list lands in
 * DeviceListItem_Click. Both paths open an RFCOMM socket and start one background thread running
 * PortRxer, which feeds received bytes through a state machine that checks header bytes and an XOR
 * checksum. A valid serial is checked against the current person's or organisation's remotes and
 * written to the shared status views and serial field in Globals, with UI work from the timer and
 * reader threads posted through RunOnUiThread.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Bluetooth;
using System.Timers;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;



namespace BTLoader
{
    /// <summary>
    /// A single shared instance sits in Globals.bTEncode; MainActivity attaches its connect button,
    /// device-list click and retries to it, and its Activity base supplies RunOnUiThread.
    /// </summary>
    public class BTEncode : Activity
    {
        BluetoothAdapter btAdapter = null;
        BluetoothDevice btDevice = null;
        /// <summary>
        /// Replaced on every connect attempt; the reader thread reads whichever socket this field
        /// holds, and enabeBluetooth skips all work while it reports connected.
        /// </summary>
        BluetoothSocket _btSocket;
        /// <summary>
        /// Matching bonded devices from the last DoBTCheck; DeviceListItem_Click treats the tapped
        /// row position as an index into this list.
        /// </summary>
        List<BluetoothDevice> bltDeviceList;
        List<BTDevice_result> btList;
        /// <summary>
        /// Receive buffer: cnt is reset after every parsing pass, so each read fills it from index
        /// 0 with up to 32 bytes, and every byte read is parsed before the next read.
        /// </summary>
        private byte[] rxBuffer = new byte[32];

        System.Timers.Timer startupTimer;
        bool btWasOn;

        bool bluetoothPaired = false;

        /// <summary>
        /// Loop condition of PortRxer; while it stays 1, the reader stops only on a zero-length
        /// read.
        /// </summary>
        private int count = 1;

        /// <summary>
        /// Null while no reader runs; both connect paths start a thread only when it is null, and
        /// PortRxer clears it on exit so the next connect starts a new one.
        /// </summary>
        private Thread uploader;

        /// <summary>
        /// Parser states in packet byte order; state++ moves to the next value, so the numbers must
        /// stay consecutive and in the same order as the bytes arrive.
        /// </summary>
        enum PacketState
        { start = 1, headerA = 2, headerB = 3, numOfBytes = 4, EIF1=5, EIF2=6, SNF1=7, SNF2=8, SNF3=9, SNF4=10, BIF=11, CHCV1 = 12, CHCV2=13, checksum = 14 };
        /// <summary>
        /// Running XOR of the packet bytes, seeded with the 0x5A start byte and compared with the
        /// packet's final byte.
        /// </summary>
        static byte chk;

        /// <summary>
        /// Holds only bit 0x10 of the first info byte, so it is 0 or 0x10; a set bit makes the UI
        /// warn that a remote's battery is low.
        /// </summary>
        static byte batStatus;

        public Button buttonBT = null;
        private const int ADD_REMOTE = 1;
        private const int EDIT_REMOTE = 2;

        private ListView remotesListView;



        /// <summary>
        /// Writes the status text and icon to both status pairs in Globals and skips any control
        /// not yet registered; because it touches views, background callers wrap it in
        /// RunOnUiThread.
        /// </summary>
        private void refreshBtStatus(string status, int btImage, bool visible)
        {
            if (Globals.resText != null)
                Globals.resText.Text = status;
            if (Globals.btStatusPic != null)
            {
                Globals.btStatusPic.SetImageResource(btImage);
                Globals.btStatusPic.Visibility = visible ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }
            if (Globals.resText2 != null)
                Globals.resText2.Text = status;

            if (Globals.btStatusPic2 != null)
            {
                Globals.btStatusPic2.SetImageResource(btImage);
                Globals.btStatusPic2.Visibility = visible ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }

        }

        public void enabeBluetooth()
        {
            // A live connection only refreshes the status, so repeated taps on the button or icon
            // do not reconnect.
            if (_btSocket != null)
            {
                if (_btSocket.IsConnected)
                {
                    refreshBtStatus(btDevice.Name + " connected", Resource.Drawable.bluetooth_logo, true);
                    return;
                }
            }
            btAdapter = BluetoothAdapter.DefaultAdapter;

            if (btAdapter != null)
            {
                // A fresh one-shot timer is made on each call; its handler stops it before
                // checking, so DoBTCheck runs once per call.
                startupTimer = new System.Timers.Timer();
                startupTimer.Interval = 5000;
                startupTimer.Elapsed += new ElapsedEventHandler(StartupTimer_Elapsed);

                // A freshly enabled adapter gets 5 s to come up before bonded devices are read; an
                // adapter that is already on is checked after 0.5 s.
                if (btAdapter.IsEnabled == false)
                {
                    btWasOn = false;
                    refreshBtStatus("Enabling Bluetooth adapter.", Resource.Drawable.bluetooth_logo, true);
                    btAdapter.Enable();
                    startupTimer.Interval = 5000;
                }
                else
                {
                    btWasOn = true;
                    refreshBtStatus("Trying Bluetooth connection.", Resource.Drawable.bluetooth_logo, true);
                    startupTimer.Interval = 500;
                }
                startupTimer.Start();
            }

            if (btAdapter == null)
            {
                refreshBtStatus("No Bluetooth adapter found.", Resource.Drawable.bt_error, true);
            }
        }



        protected void StartupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a pool thread, so DoBTCheck and its blocking Connect
            // run off the UI thread; stopping first keeps the timer from firing again while
            // connecting.
            startupTimer.Stop();

            DoBTCheck();
        }

        public void DoBTCheck()
        {
            // Case-sensitive match on the device name: "btloader-7" matches but "BTLoader-7" does
            // not. Devices with no name are skipped.
            bltDeviceList = btAdapter.BondedDevices.Where(bd => bd.Name != null && bd.Name.Contains("btloader")).ToList();
            // Exactly one match connects at once; more than one shows the picker; none reports
            // that no loader was found.
            if (bltDeviceList.Count == 1)
            {
                RunOnUiThread(() =>
                {
                    Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;
                });

                btDevice = bltDeviceList[0];

                RunOnUiThread(() =>
                {
                    refreshBtStatus(btDevice.Name + " found. Connecting...", Resource.Drawable.bluetooth_logo, true);
                });

                // Same fixed service UUID that DeviceListItem_Click uses; the loader must offer an
                // RFCOMM service under it.
                Java.Util.UUID MY_UUID =
                        Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
                try
                {
                    _btSocket = btDevice.CreateRfcommSocketToServiceRecord(MY_UUID);
                    // Connect blocks until the link is up or throws; a throw lands in the catch
                    // below, which closes the socket and shows the connect button again.
                    if (!_btSocket.IsConnected)
                        _btSocket.Connect();

                    if (_btSocket.IsConnected)
                    {
                        RunOnUiThread(() =>
                        {
                            refreshBtStatus(btDevice.Name + " connected", Resource.Drawable.bluetooth_logo, true);
                        });
                        bluetoothPaired = true;
                        // At most one reader thread runs; a reconnect while one is still running
                        // reuses it, since it reads the field that now holds the new socket.
                        if (uploader == null)
                        {
                            uploader = new Thread(PortRxer);
                            uploader.IsBackground = true;
                            uploader.Start();
                        }
                    }
                }
                catch (Exception)
                {
                    // ?. covers the case where no socket was ever assigned.
                    _btSocket?.Close();
                    RunOnUiThread(() =>
                    {
                        refreshBtStatus("Unable to connect to " + btDevice.Name, Resource.Drawable.bt_error, true);
                        bluetoothPaired = false;
                        if (Globals.busyWith == Globals.Stage.RemoteView)
                        {
                            buttonBT.Visibility = Android.Views.ViewStates.Visible;
                        }

                    });


                }


            }
            else if (bltDeviceList.Count > 1)
            {
                RunOnUiThread(() =>
                {
                    Globals.resText.Text = "Select BT Loader from list";
                    btList = new List<BTDevice_result>(bltDeviceList.Count);
                    foreach (BluetoothDevice bd in bltDeviceList)
                    {
                        btList.Add(new BTDevice_result() { deviceName = bd.Name, deviceID = bd.Address });
                    }
                    // The adapter is created only when none exists and starts hidden; visibility
                    // is then set from the stage just below.
                    if (Globals.btDeviceList.Adapter == null)
                    {
                        Globals.btDeviceList.Adapter = new BTListAdapter(this, btList);
                        Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;
                    }
                    // The picker is shown only in the RemoteView stage and kept hidden on any
                    // other screen.
                    if (Globals.busyWith == Globals.Stage.RemoteView)
                    {
                        Globals.btDeviceList.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else
                    {
                        Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;
                    }
                });
            }
            else if (btDevice == null)
            {
                // Reached only when no device matches and none was picked before; if btDevice is
                // already set, a zero-match check changes nothing on screen.
                RunOnUiThread(() =>
                {
                    refreshBtStatus("BT Loader not found.", Resource.Drawable.bt_error, true);
                    if (Globals.busyWith == Globals.Stage.RemoteView)
                    {
                        buttonBT.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else
                        Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;
                });
            }
        }


        /// <summary>
        /// Any read error comes back as 0 bytes, the same as end of stream, so PortRxer stops and
        /// closes the link in both cases.
        /// </summary>
        public static async Task<int> ReadFromSocket(BluetoothSocket skt, byte[] bfr, int pos, int len)
        {
            try
            {
                return await skt.InputStream.ReadAsync(bfr, pos, len);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Body of the background reader thread. Parser state and checksum live outside the read
        /// loop and carry over between reads, so a packet split across two reads still parses.
        /// </summary>
        public async void PortRxer()
        {
            int cnt = 0;
            PacketState state = PacketState.start;
            string sn = "";
            string snpart = "";
            string vals = "";

            // Nothing runs if the socket is not connected when the thread starts.
            if (_btSocket.IsConnected)
            {
                do
                {
                    try
                    {
                        // Reads at most the free space after cnt; since cnt is 0 at each read,
                        // that is up to 32 bytes.
                        int result = await ReadFromSocket(_btSocket, rxBuffer, cnt, rxBuffer.Length - cnt);
                        cnt += result;
                        // Nothing read: the link is gone (a failed read gives 0 too), so stop and close.
                        if (result == 0)
                            break;
                    }
                    catch
                    {
                        // If the read itself throws, the socket is closed and the loop goes on to
                        // parse any bytes already counted.
                        if (_btSocket.IsConnected)
                            _btSocket.Close();
                    }
                    if (cnt >= 1)
                    {

                        for (int i = 0; i < cnt; i++)
                        {
                            vals += rxBuffer[i].ToString("X") + " - ";

                            switch (state)
                            {
                                case PacketState.start:
                                    // Bytes before 0x5A are skipped; a start byte reseeds the
                                    // checksum and clears the serial being built.
                                    if (rxBuffer[i] == 0x5a)
                                    {
                                        state++;
                                        chk = 0x5a;
                                        sn = "";
                                        vals = "5A - ";
                                    }
                                    break;
                                // Each header byte must match exactly, or the parser goes back to
                                // waiting for a start byte.
                                case PacketState.headerA:
                                    if (rxBuffer[i] == 0xeb)
                                    {
                                        state++;
                                        chk ^= rxBuffer[i];
                                    }
                                    else
                                        state = PacketState.start;
                                    break;
                                case PacketState.headerB:
                                    if (rxBuffer[i] == 0x0d)
                                    {
                                        state++;
                                        chk ^= rxBuffer[i];
                                    }
                                    else
                                        state = PacketState.start;
                                    break;
                                // The length byte is only folded into the checksum; the packet
                                // length is fixed at 13 bytes by the state sequence.
                                case PacketState.numOfBytes:
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.EIF1:
                                    state++;
                                    chk ^= rxBuffer[i];
                                    // Only the low-battery bit is kept; the other bits of this
                                    // byte feed just the checksum.
                                    batStatus = (byte)(rxBuffer[i] & 0x10);
                                    break;
                                case PacketState.EIF2:
                                    // Only the low nibble is kept, as one hex digit that becomes
                                    // the serial's top digit.
                                    snpart = (rxBuffer[i] & 0xf).ToString("X");
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.SNF1:
                                    sn = rxBuffer[i].ToString("X2");
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.SNF2:
                                    // Each later byte is prepended, so the serial is built from
                                    // its low byte first.
                                    sn = rxBuffer[i].ToString("X2") + sn;
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.SNF3:
                                    sn = rxBuffer[i].ToString("X2") + sn;
                                    state++;
                                    chk ^= rxBuffer[i];
                                    // Example: EIF2 low nibble 0x3, SNF1 0x45, SNF2 0x23 and SNF3
                                    // 0x01 give "45", then "2345", then "012345", and finally
                                    // "3012345".
                                    sn = snpart + sn;
                                    break;
                                // The remaining bytes up to the checksum only feed the XOR.
                                case PacketState.SNF4:
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.BIF:
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.CHCV1:
                                    state++;
                                    chk ^= rxBuffer[i];
                                    break;
                                case PacketState.CHCV2:
                                    // The last byte must equal the XOR of the 12 bytes before it
                                    // and is not folded in itself; on a mismatch the packet is
                                    // dropped without any message.
                                    if (chk == rxBuffer[i])
                                    {
                                        // While remotes are not being accepted, valid packets are
                                        // parsed and then ignored.
                                        if (Globals.canAcceptRemotes)
                                        {
                                            // Seven hex digits always fit an int: "3012345"
                                            // becomes 50406213, and that decimal string is what is
                                            // compared and shown.
                                            int iSerno = Convert.ToInt32(sn.ToUpper(), 16);
                                            bool exists = false;
                                            // "PERSON" checks the selected person's remotes; any
                                            // other value checks the organisation-wide list in
                                            // Globals.orgRemotes.
                                            if (Globals.encodeList.Equals("PERSON"))
                                            {
                                                for (int x = 0; x < Globals.selectedBtPerson.Remotes.Count; x++)
                                                {
                                                    if (Globals.selectedBtPerson.Remotes[x].RemoteSerial == iSerno.ToString())
                                                    {
                                                        exists = true;
                                                        break;
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                for (int x = 0; x < Globals.orgRemotes.Count; x++)
                                                {
                                                    if (Globals.orgRemotes[x].RemoteSerial == iSerno.ToString())
                                                    {
                                                        exists = true;
                                                        break;
                                                    }
                                                }

                                            }
                                            if (!exists)
                                            { 
                                            // Set here and cleared by the UI callback, so a new
                                            // serial arriving before the screen shows the previous
                                            // one is dropped, not queued.
                                            if (Globals.busyWithRemote == false)
                                            {
                                                Globals.busyWithRemote = true;
                                                
                                                RunOnUiThread(() =>
                                                    {
                                                        if ((batStatus & 0x10) == 0x10)
                                                        {
                                                            Toast.MakeText(Globals.mainContext, "Remote battery low.", ToastLength.Long).Show();
                                                        }
                                                        refreshBtStatus(iSerno.ToString(), Resource.Drawable.bluetooth_logo, true);
                                                        // The serial goes into the shared serial edit field
                                                        // as well as the status line.
                                                        Globals.edtRemoteSerial.Text = iSerno.ToString();
                                                        Globals.busyWithRemote = false;
                                                    });

                                            }
                                            }
                                            else
                                            {
                                                // Duplicates are reported even while busyWithRemote
                                                // is set, with the low-battery note appended to the
                                                // same message.
                                                string prompt = iSerno.ToString() + " Already exists.";
                                                if ((batStatus & 0x10) == 0x10)
                                                {
                                                    prompt += " Remote battery low.";
                                                }
                                                RunOnUiThread(() =>
                                                {
                                                    refreshBtStatus(prompt, Resource.Drawable.bluetooth_logo, true);
                                                    Toast.MakeText(Globals.mainContext, prompt, ToastLength.Short).Show();

                                                });

                                            }

                                        }
                                    }
                                    // Whether the checksum matched or not, the parser goes back to
                                    // waiting for a new start byte.
                                    state = PacketState.start;
                                    break;

                                default:
                                    break;
                            }



                        }
                        // All received bytes have been parsed, so the next read writes from the
                        // start of rxBuffer.
                        cnt = 0;
                    }
                }
                while (count == 1);


                {
                    // Reached after a zero-length read: the socket is closed and the status shows
                    // either "Socket Closed" or the close error's message.
                    try {

                        _btSocket.Close();
                        RunOnUiThread(() =>
                        {
                            refreshBtStatus("Socket Closed", Resource.Drawable.bt_error, true);
                        });
                        }
                    catch (System.Exception bpcex)
                    {
                        RunOnUiThread(() =>
                        {
                            refreshBtStatus(bpcex.Message, Resource.Drawable.bt_error, true);
                        });

                    }
                }
                // The next connect starts a new reader.
                uploader = null;
            }

        }


        public void DeviceListItem_Click(Object sender, AdapterView.ItemClickEventArgs e)
        {
            // Relies on the list rows being in the same order as bltDeviceList.
            btDevice = bltDeviceList[e.Position];

            Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;

            if (btDevice == null)
            {
                refreshBtStatus("BT Loader not found", Resource.Drawable.bt_error, true);
            }
            else
            {
                refreshBtStatus(btDevice.Name + " found. Connecting...", Resource.Drawable.bt_error, true);

                Java.Util.UUID MY_UUID =
                        Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
                // The connect blocks until the link is up or fails, so it runs off the UI thread.
                Task.Run(() =>
                {
                    // The connect steps match DoBTCheck, but on success the connect button is also
                    // hidden.
                    try
                    {
                        _btSocket = btDevice.CreateRfcommSocketToServiceRecord(MY_UUID);
                        if (!_btSocket.IsConnected)
                            _btSocket.Connect();

                        if (_btSocket.IsConnected)
                        {
                            RunOnUiThread(() =>
                            {
                                refreshBtStatus(btDevice.Name + " connected", Resource.Drawable.bluetooth_logo, true);
                                buttonBT.Visibility = Android.Views.ViewStates.Gone;
                            });
                            bluetoothPaired = true;
                            // Same single-reader guard as in DoBTCheck.
                            if (uploader == null)
                            {
                                uploader = new Thread(PortRxer);
                                uploader.IsBackground = true;
                                uploader.Start();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _btSocket?.Close();
                        RunOnUiThread(() =>
                        {
                            refreshBtStatus("Unable to connect to " + btDevice.Name, Resource.Drawable.bt_error, true);
                            // On failure the picker comes back in the RemoteView stage so another
                            // device can be tried.
                            if (Globals.busyWith == Globals.Stage.RemoteView)
                            {
                                Globals.btDeviceList.Visibility = Android.Views.ViewStates.Visible;
                            }
                            else
                            {
                                Globals.btDeviceList.Visibility = Android.Views.ViewStates.Gone;
                            }
                        });

                    }
                });
            }
        }

    }
}
