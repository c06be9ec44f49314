/*
 * Reads one NFC tag in the background. A BackgroundWorker repeatedly resets the reader's HF field
 * and runs an inventory until a tag appears, the stopwatch passes its timeout or the task is
 * cancelled. The first tag found is driven through a state machine (unresolved, unread, fix) that
 * reads its header and data. When reading fails, the machine rewrites the tag from a repository
 * backup or, for ST25DV02KW1/2 ICs, from the chip's own backup features. Each outcome is reported
 * to the IReadTaskListener and ends the loop through StopWorker. Completion then switches HF off
 * and releases the worker so Run can start again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using Prism.Events;

using mset.NSDevice;
using mset.NSComInterface.Nfc.NfcOperations;
using mset.NSComInterface.Nfc.Workers;

using OBID;
using mset.NSComInterface.TaskInterface;

namespace mset.NSComInterface.Nfc.Tasks
{
    #region ReadTask

    class ReadTask
    {
        private readonly IEventAggregator Ea = null;
        private readonly string uuid = "";

        private BackgroundWorker worker = null;
        IReadTaskListener listener = null;

        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// The timeout is 30000 ms, measured from the start of DoWork and checked only in rounds
        /// where no tag was found.
        /// </summary>
        readonly int timeoutTimeMs = 30000;

        NfcComDevice myInterface = null;

        public ReadTask(IEventAggregator ea, IReadTaskListener listener, BaseComDevice SelectedInterfaceDevice, string uuid)
        {
            this.listener = listener;
            this.Ea = ea;
            this.uuid = uuid;
            this.myInterface = (NfcComDevice)SelectedInterfaceDevice;
        }

        public void Run()
        {
            // An existing worker has not yet completed, so Run is ignored until RunWorkerCompleted
            // clears it.
            if (worker != null)
            {
                return;
            }
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += this.Worker_DoWork;
            worker.RunWorkerCompleted += this.Worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // StopWorker sets the stopwatch to null, so a run after a stop needs a fresh one here.
            // An aborted run leaves it running, so every run restarts it from zero.
            if (stopWatch == null)
            {
                stopWatch = new Stopwatch();
            }
            this.stopWatch.Restart();

            while (!worker.CancellationPending)
            {
                Devices.Instance.StartSession(null, "");
                // A failed HF reset counts as a reader problem and ends the task without a timeout
                // check.
                if (NfcResetHF.ResetHF(Ea, myInterface.Reader.GetReaderImpl()) == false)
                {
                    listener?.ReadTaskComDeviceProblem();
                    StopWorker();
                    return;
                }

                List<Device> tags = NfcInventory.Inventory(Ea, myInterface);
                Device tag = null;
                // Only the first inventoried tag is read, and any other tags in the field are
                // ignored this round.
                if (tags.Count >= 1)
                {
                    tag = tags[0];
                }

                if (tag != null)
                {
                    // An ICUNKNOWN tag comes back from NfcInventory as incorrect and is reported
                    // as failed without any read attempt.
                    if (tag.State == Device.States.incorrect)
                    {
                        StopWorker();
                        listener.ReadTaskMemoryFailed(tag);
                        return;
                    }

                    if (ProcessDevice(tag))
                    {
                        StopWorker();
                        listener.ReadTaskMemorySuccess(tag);
                        return;
                    }
                    else
                    {
                        StopWorker();
                        listener.ReadTaskMemoryFailed(tag);
                        return;
                    }
                }

                // With no tag, the loop repeats until the stopwatch passes timeoutTimeMs, and
                // CheckTimeout then stops the worker and reports the timeout.
                if (CheckTimeout() == true)
                {
                    return;
                }
            }

            // Reached only when cancellation was requested, for example through Abort. The outcome
            // paths return earlier without setting Result.
            e.Result = true;
            Console.Out.WriteLine("Leave Read Task");
        }
        /// <summary>
        /// Drives one tag until it is read (true) or given up (false). Unresolved reads the header
        /// and zeroes the CRC, ISO and fix counters. Unread reads the data, and fix restores and
        /// rewrites memory before retrying unread. FixCounter is never reset by unread, so
        /// alternating unread and fix still ends. Example: every fix visit raises the counter, so
        /// visits one to six take it from 1 to 6, and on the seventh visit 6 exceeds 5 and the
        /// device is broken.
        /// </summary>
        private bool ProcessDevice(Device dev)
        {
            while (true)
            {
                switch (dev.State)
                {
                    case Device.States.unresolved:
                        if (!NfcReadHeader.Read(Ea, this.myInterface, dev))
                        {
                            return false;
                        }
                        dev.InvalidCrcCounter = 0;
                        dev.IsoErrorCounter = 0;
                        dev.FixCounter = 0;
                        dev.State = Device.States.unread;
                        break;
                    case Device.States.unread:
                        if (!NfcReadData.Read(Ea, this.myInterface, dev))
                        {
                            dev.State = Device.States.fix;
                        }
                        else
                        {

                            dev.State = Device.States.readed;
                            return true;
                        }

                        break;
                    case Device.States.fix:
                        if (dev.FixCounter > 5)
                        {
                            dev.FixCounter = 0;
                            dev.State = Device.States.broken;
                            return false;
                        }
                        dev.FixCounter++;
                        Console.WriteLine("Fix counter " + dev.FixCounter);

                        // A backup in the device repository takes priority. Without one, only
                        // ST25DV02KW1 and ST25DV02KW2 can fall back to their own backup features,
                        // and other ICs are broken.
                        if (NSDeviceRepository.DeviceRepository.Instance.Exists(dev))
                        {
                            NSDevice.NSMemory.Memory mem = NSDeviceRepository.DeviceRepository.Instance.Restore(dev);
                            if (mem != null)
                            {
                                dev.IcMemory.SetMemory(mem);
                                if (!NfcWriteData.Write(Ea, this.myInterface, dev, true))
                                {
                                    // A failed write stays in fix, so the next pass counts another
                                    // attempt.
                                    break;
                                }

                                dev.State = Device.States.unread;
                            }
                            else
                            {
                                dev.State = Device.States.broken;
                                return false;
                            }
                        }
                        else
                        {
                            if (dev.Ic.Name.Equals("ST25DV02KW1") || dev.Ic.Name.Equals("ST25DV02KW2"))
                            {
                                Console.WriteLine("Restore from backup");
                                dev.Features.RestoreFromBackup();
                                dev.Features.UpdateCrc();
                                if (!NfcWriteData.Write(Ea, this.myInterface, dev, true))
                                {
                                    break;
                                }

                                dev.State = Device.States.unread;
                            }
                            else
                            {
                                dev.State = Device.States.broken;
                                return false;
                            }
                        }
                        break;
                    default:
                        // Any other state throws. The worker passes the exception to
                        // RunWorkerCompleted, which reports a com device problem.
                        throw new Exception("Nieprawidlowy stan device: " + dev.State);
                }
            }
        }

        /// <summary>
        /// Notifies ReadTaskAbort and requests cancellation only once per run, but switches HF off
        /// on every call, even with no worker.
        /// </summary>
        public void Abort()
        {
            if (worker != null)
            {
                if (worker.CancellationPending == false)
                {
                    listener.ReadTaskAbort();
                    this.worker.CancelAsync();
                }
            }
            this.myInterface.HFOff();
        }

        /// <summary>
        /// Clearing listener stops further callbacks, and disposing and nulling worker lets Run
        /// start a new read on this instance.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                listener?.ReadTaskComDeviceProblem();
            }
            listener = null;

            this.worker.Dispose();
            this.worker = null;
            this.myInterface.HFOff();
            Console.Out.WriteLine("Read Task RunWorkerCompleted");
        }

        /// <summary>
        /// True ends the round loop. A cleared stopwatch means StopWorker already ran, while an
        /// elapsed timeout stops the worker and reports ReadTaskTimeout.
        /// </summary>
        private bool CheckTimeout()
        {
            if (this.stopWatch == null)
            {
                this.StopWorker();
                return true;
            }

            if (this.stopWatch.ElapsedMilliseconds > this.timeoutTimeMs)
            {
                this.StopWorker();
                listener.ReadTaskTimeout();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only requests cancellation. DoWork returns by itself right after each call, and
        /// RunWorkerCompleted does the cleanup.
        /// </summary>
        private void StopWorker()
        {
            if (this.worker != null)
            {
                this.worker.CancelAsync();
            }

            if (this.stopWatch != null)
            {
                this.stopWatch.Stop();
                this.stopWatch = null;
            }
        }
    }
    #endregion
}
