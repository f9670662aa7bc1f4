/*
 * Reads weights from a scale on a serial port that sends readings on its own. One static
 * SerialPort stays open between calls, and its DataReceived handler stores the last line of text
 * as CurrentWeight along with the time it arrived. On the first data received, a background thread
 * starts that resets the weight to "NULL" whenever no data has arrived for more than 2 seconds.
 * GetWeight and Check open the port on demand, closing it first if another port name is asked for,
 * and then judge the stored value. A reading older than 6 seconds gives NotWorkMode, whole-number
 * text gives Success, and anything else gives GettingDataMode.
 */
using G.DeskCommon.Model;
using System;
using System.IO.Ports;
using System.Text;

namespace G.DeskCommon.Scale
{
    public static class CommScaleOperation
    {
        public static SerialPort comm = new SerialPort();

        /// <summary>
        /// Null until the first reading arrives, and "NULL" after the watchdog resets it.
        /// </summary>
        private static string CurrentWeight { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue until the first reading, so before any data the age checks
        /// exceed 6 seconds and give NotWorkMode.
        /// </summary>
        private static DateTime CurrentWeightSetTime { get; set; }
        /// <summary>
        /// Set once the watchdog thread is started. Nothing in this class clears it.
        /// </summary>
        private static bool bStartCheckWeight = false;
        /// <summary>
        /// Guards the writes to CurrentWeight from the handler and the watchdog.
        /// </summary>
        private static object current_sync = new object();
        private static void comm_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!comm.IsOpen)
            {
                return;
            }
            // Waits 100 ms before reading BytesToRead, so bytes that arrive during the wait are
            // read in the same call.
            System.Threading.Thread.Sleep(100);
            try
            {
                int Length = comm.BytesToRead;
                byte[] inBuffer = new byte[Length];
                comm.Read(inBuffer, 0, Length);
                // Splits on CR and on LF separately, drops empty pieces and keeps only the last
                // one. For example, "120\r\n125" stores "125", and "120\r\n" stores "120".
                string[] input = Encoding.ASCII.GetString(inBuffer).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                lock (current_sync)
                {
                    // If nothing is left after splitting, input is empty and this index throws.
                    // The empty catch swallows the exception and keeps the previous weight and
                    // time.
                    CurrentWeight = input[input.Length - 1];
                    CurrentWeightSetTime = DateTime.Now;
                }
            }
            catch
            {
            }
            if (!bStartCheckWeight)
            {
                // An endless loop that checks every 50 ms on a background thread, so it does not
                // keep the process alive. It keeps running after the port is closed.
                System.Threading.Thread thr = new System.Threading.Thread(delegate ()
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;
                    while (true)
                    {
                        // If a reading arrives every second, the gap never exceeds 2 s and the
                        // weight stays. If readings stop, the weight becomes "NULL" after a little
                        // over 2 s, so GetWeight reports GettingDataMode until the age passes 6 s
                        // and gives NotWorkMode.
                        if ((DateTime.Now - CurrentWeightSetTime).TotalSeconds > 2)
                        {
                            lock (current_sync)
                            {
                                CurrentWeight = "NULL";
                            }
                        }
                        System.Threading.Thread.Sleep(50);
                    }
                });
                thr.Start();
                bStartCheckWeight = true;
            }
        }
        public static void FindDevices(out string[] ComPortName)
        {
            ComPortName = SerialPort.GetPortNames();
        }
        /// <summary>
        /// weight is set only on Success. For every other code it keeps the caller's value.
        /// </summary>
        public static int GetWeight(string portName, int baudRate, ref string weight)
        {
            try
            {
                if (portName != comm.PortName && comm.IsOpen)
                {
                    comm.DataReceived -= comm_DataReceived;
                    comm.Close();
                }
                if (!comm.IsOpen)
                {
                    comm.ReadTimeout = CommonClass.PrintTimeOut;
                    comm.WriteTimeout = CommonClass.PrintTimeOut;
                    comm.PortName = portName;
                    comm.BaudRate = baudRate;
                    try
                    {
                        comm.Open();
                        // The handler is attached only after Open succeeds and detached before
                        // each close in this class, so reopening does not attach it a second time.
                        comm.DataReceived += comm_DataReceived;
                    }
                    catch (Exception ex)
                    {
                        Logger.Current.Error(ex);
                        return ScaleStatusCode.ConnectFailed;
                    }
                }
                // Before the first reading, waits one second to give the scale time to send. The
                // age check then decides the result.
                if (string.IsNullOrEmpty(CurrentWeight))
                {
                    System.Threading.Thread.Sleep(1000);
                }
                TimeSpan ts = DateTime.Now - CurrentWeightSetTime;
                // A reading older than 6 seconds, or no reading at all, gives NotWorkMode before
                // the value is examined.
                if (ts.TotalSeconds > 6)
                {
                    return ScaleStatusCode.NotWorkMode;
                }
                // Copied once so that the parsed text and the returned text are the same, even if
                // the handler or the watchdog replaces the weight in between.
                string weightTemp = CurrentWeight;
                long l;
                // Only whole-number text counts as a weight. "NULL", an empty string or a decimal
                // gives GettingDataMode.
                if (long.TryParse(weightTemp, out l))
                {
                    weight = weightTemp;
                    return ScaleStatusCode.Success;
                }
                else
                {
                    return ScaleStatusCode.GettingDataMode;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
                return ScaleStatusCode.ReadOrWriteFailed;
            }
        }
        public static int Check(string portName, int baudRate)
        {
            try
            {
                if (portName != comm.PortName && comm.IsOpen)
                {
                    comm.DataReceived -= comm_DataReceived;
                    comm.Close();
                }
                if (!comm.IsOpen)
                {
                    try
                    {
                        comm.ReadTimeout = CommonClass.PrintTimeOut;
                        comm.WriteTimeout = CommonClass.PrintTimeOut;
                        comm.PortName = portName;
                        comm.BaudRate = baudRate;
                        comm.Open();
                        comm.DataReceived += comm_DataReceived;
                    }
                    catch (Exception ex)
                    {
                        Logger.Current.Error(ex);
                        return ScaleStatusCode.ConnectFailed;
                    }
                }
                // Always waits 1.1 s so that a port opened just now has time to receive a reading
                // before it is judged.
                System.Threading.Thread.Sleep(1100);
                TimeSpan ts = DateTime.Now - CurrentWeightSetTime;
                if (ts.TotalSeconds > 6)
                {
                    return ScaleStatusCode.NotWorkMode;
                }
                long l;
                if (long.TryParse(CurrentWeight, out l))
                {
                    return ScaleStatusCode.Success;
                }
                else
                {
                    return ScaleStatusCode.GettingDataMode;
                }
            }
            catch
            {
                // Exceptions are not logged here and give UnknownError.
                return ScaleStatusCode.UnknownError;
            }
        }
        /// <summary>
        /// Detaches the handler before closing the port. The watchdog thread and the stored weight
        /// stay as they are.
        /// </summary>
        public static void CommSafeClose()
        {
            try
            {
                if (comm.IsOpen)
                {
                    comm.DataReceived -= comm_DataReceived;
                    comm.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Error("串口电子秤关闭异常：" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }
    }
}
