// Plain stand-in for Xamarin.Android's platform (Mono.Android): Android.Bluetooth. The paired devices
// are simulated BT Loaders, set by environment variables: BT_PAIRED (names, comma-separated),
// BT_OUT_OF_RANGE (names whose Connect fails) and BT_ADAPTER=off (the adapter starts off).
// A connect takes a moment. A connected loader sends the packet of a remote held to it (Driver.HoldRemote)
// over its socket, until its link drops (Driver.DropLink).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        readonly List<BluetoothDevice> paired;
        internal BluetoothSocket Connected;

        BluetoothAdapter(IEnumerable<string> names, bool enabled)
        {
            paired = names.Select((name, i) => new BluetoothDevice(name, "00:15:83:00:00:" + (i + 1).ToString("X2"))).ToList();
            IsEnabled = enabled;
        }

        public static BluetoothAdapter DefaultAdapter { get; private set; }

        public bool IsEnabled { get; private set; }

        public ICollection<BluetoothDevice> BondedDevices => IsEnabled ? paired : new List<BluetoothDevice>();

        public bool Enable()
        {
            IsEnabled = true;
            return true;
        }

        internal static void Reset() =>
            DefaultAdapter = new BluetoothAdapter(Setting("BT_PAIRED"), Environment.GetEnvironmentVariable("BT_ADAPTER") != "off");

        internal static string[] Setting(string name) =>
            (Environment.GetEnvironmentVariable(name) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public class BluetoothDevice
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);

        // 5A EB 0D N EIF1 EIF2 SNF1 SNF2 SNF3 SNF4 BIF CHCV1 CHK: the serial's top hex digit in EIF2's low
        // nibble, then its bytes low first; 0x10 in EIF1 for a low battery; CHK is the XOR of the rest.
        internal static byte[] Packet(long serial, bool lowBattery)
        {
            byte[] packet = { 0x5A, 0xEB, 0x0D, 0x09, (byte)(lowBattery ? 0x10 : 0), (byte)((serial >> 24) & 0x0F),
                (byte)serial, (byte)(serial >> 8), (byte)(serial >> 16), 0, 0, 0, 0 };
            for (int i = 0; i < packet.Length - 1; i++)
                packet[packet.Length - 1] ^= packet[i];
            return packet;
        }
    }

    public class BluetoothSocket
    {
        readonly BluetoothDevice device;
        LoaderStream stream;

        internal BluetoothSocket(BluetoothDevice device)
        {
            this.device = device;
        }

        public bool IsConnected { get; private set; }

        public Stream InputStream => stream;

        public void Connect()
        {
            Thread.Sleep(300);
            if (BluetoothAdapter.Setting("BT_OUT_OF_RANGE").Contains(device.Name))
                throw new IOException("read failed, socket might closed or timeout, read ret: -1");
            stream = new LoaderStream();
            IsConnected = true;
            BluetoothAdapter.DefaultAdapter.Connected = this;
        }

        public void Close() => IsConnected = false;

        internal void Send(byte[] bytes) => stream.Send(bytes);

        internal void Drop() => stream.Drop();
    }

    // Blocks a reader until the loader sends; Send returns once the reader has taken the bytes and
    // asks for more, so that what the app does with them is already on the UI queue.
    class LoaderStream : Stream
    {
        readonly BlockingCollection<byte[]> sent = new BlockingCollection<byte[]>();
        byte[] current = new byte[0];
        int position, sends, takes;
        volatile bool waiting;

        // The link is gone: a read waiting or to come fails, as Android's does.
        internal void Drop() => sent.CompleteAdding();

        internal void Send(byte[] bytes)
        {
            sent.Add(bytes);
            int count = Interlocked.Increment(ref sends);
            SpinWait.SpinUntil(() => waiting && Volatile.Read(ref takes) == count, 5000);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (position == current.Length)
            {
                waiting = true;
                if (!sent.TryTake(out byte[] next, Timeout.Infinite))
                    throw new IOException("bt socket closed, read return: -1");
                current = next;
                waiting = false;
                Interlocked.Increment(ref takes);
                position = 0;
            }
            int n = Math.Min(count, current.Length - position);
            Array.Copy(current, position, buffer, offset, n);
            position += n;
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
