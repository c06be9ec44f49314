/*
 * Programs NFC tags in the background with the features of a source Device. Each round resets HF,
 * runs an inventory and, for every tag not yet handled in this run, drives a state machine. That
 * machine reads the header and data, checks the tag's Nc against the source, backs the memory up
 * in the device repository, copies the source features, writes, reads back to verify and deletes
 * the backup. Failures go through fix, which rewrites a backup, until the tag is given up as
 * broken. Handled UUIDs are kept in programmed. Once qtyToWrite of them exist, or on Abort,
 * failure counts over the session's devices decide between a fail message with
 * WriteTaskMemoryFailed and WriteTaskMemorySuccess.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using Prism.Events;

using mset.NSComInterface.Nfc.NfcOperations;
using mset.NSComInterface.Nfc.Workers;
using mset.NSDevice;
using mset.NSEventAggregator;
using mset.Properties;
using OBID;
using FEDM.Core.TagHandler;
using mset.NSComInterface;
using mset.NSMemoryIc;
using mset.NSComInterface.TaskInterface;

namespace mset.NSComInterface.Nfc.Tasks
{
    #region WriteTask

    class WriteTask
    {
        private readonly IEventAggregator Ea = null;

        /// <summary>
        /// Template whose Nc must match each tag and whose features are copied onto it. It is also
        /// handed to the session together with pathToConfigFile.
        /// </summary>
        private Device sourceDevice;
        private readonly string pathToConfigFile;

        IWriteTaskListener listener = null;

        /// <summary>
        /// Target number of handled tags. Zero or less never ends the run by count, so only Abort,
        /// cancellation, a reader error or an exception stops it.
        /// </summary>
        readonly int qtyToWrite = 0;

        NfcComDevice myInterface = null;

        BackgroundWorker worker = null;
        List<Device> tags = null;

        /// <summary>
        /// UUIDs of tags that reached a final state this run, successful or failed. A tag listed
        /// here is skipped in later rounds.
        /// </summary>
        List<string> programmed = new List<string>();

        /// <summary>
        /// Recomputed by CalculateFailedDrivers from the session's devices after every handled tag
        /// and on Abort.
        /// </summary>
        int failCount = 0;
        int isProtectedCount = 0;
        int isMismatchCount = 0;

        /// <summary>
        /// Result of the most recent ProcessDevice call, read when choosing the fail message for a
        /// single handled tag.
        /// </summary>
        Device programmedDevice = null;

        public WriteTask(IEventAggregator ea, IWriteTaskListener listener, BaseComDevice SelectedInterfaceDevice, Device sourceDevice, int howManyToWrite, string pathToConfigFile)
        {
            this.listener = listener;
            this.Ea = ea;
            this.myInterface = (NfcComDevice)SelectedInterfaceDevice;
            this.sourceDevice = sourceDevice;
            this.qtyToWrite = howManyToWrite;
            this.pathToConfigFile = pathToConfigFile;
        }

        public void Run()
        {
            // worker is never cleared, so each instance runs at most once and later Run calls do
            // nothing.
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
            // Unlike ReadTask, the session is opened once per run and carries the source device
            // and configuration path.
            Devices.Instance.StartSession(sourceDevice, pathToConfigFile);

            bool isAlreadyProgrammed = false;

            // Resets the listener's inventory and fail counts before the first round.
            listener?.WriteTaskInventory(0);
            listener?.WriteTaskFails(failCount);

            listener?.WriteTaskStart();
            listener?.WriteTaskFailMessage("");

            // The loop has no timeout. It ends only through cancellation, a reader error, reaching
            // qtyToWrite or an exception.
            while (true)
            {
                Ea.GetEvent<ErrorLogEvent>().Publish("");
                Ea.GetEvent<ErrorLogEvent>().Publish("");
                Ea.GetEvent<ErrorLogEvent>().Publish("---------------------------- NEXT PROGRAMMING ROUND -------------------------");

                if (worker.CancellationPending)
                {
                    return;
                }

                if (NfcResetHF.ResetHF(Ea, myInterface.Reader.GetReaderImpl()) == false)
                {
                    StopWorker();
                    listener?.WriteTaskMemoryFailed();
                    listener?.WriteTaskFailMessage("NFCReaderError");

                    return;
                }
                tags = NfcInventory.Inventory(Ea, myInterface);

                listener?.WriteTaskInventory(tags.Count);

                // An empty inventory simply starts the next round.
                if (tags.Count == 0)
                {
                }
                else
                {
                    // A reader that can program several tags waits until exactly qtyToWrite tags
                    // are in the field. For example, with qtyToWrite 3 and two tags present, the
                    // round is skipped and the inventory repeats.
                    if (myInterface.CanMultipleProgramm())
                    {
                        if (tags.Count != qtyToWrite && qtyToWrite > 0)
                        {
                            continue;
                        }
                    }

                    // Reset session for removed tags
                    foreach (Device storedDevice in Devices.Instance.GetDevices())
                    {
                        bool found = false;
                        foreach (Device inventoryDevice in tags)
                        {
                            if (storedDevice.Uuid.Equals(inventoryDevice.Uuid))
                            {
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            storedDevice.Ic.ResetSession();
                        }
                    }

                    foreach (Device tag in tags)
                    {

                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        // Tags already in programmed, failed ones included, are skipped, so each
                        // tag is handled once per run.
                        isAlreadyProgrammed = false;
                        foreach (string uuid in programmed)
                        {
                            if (tag.Uuid.Equals(uuid))
                            {
                                isAlreadyProgrammed = true;
                                break;
                            }
                        }

                        if (isAlreadyProgrammed)
                        {
                            continue;
                        }

                        programmedDevice = null;
                        // null means the unprogrammed step found no repository backup. The tag
                        // stays out of programmed and is tried again next round.
                        programmedDevice = ProcessDevice(tag);

                        if (programmedDevice != null)
                        {
                            programmed.Add(programmedDevice.Uuid);
                            listener?.WriteTaskTag(programmedDevice);
                        }

                        // Failures are counted over all devices held by Devices.Instance, not only
                        // this tag's result, and pushed to the listener after each tag.
                        CalculateFailedDrivers();
                        listener?.WriteTaskFails(failCount);

                        // Example: qtyToWrite 2 with one broken tag and one programmed tag ends
                        // here with programmed.Count 2, and the failure is reported through
                        // failCount. After an Abort, which reports on its own, the next
                        // CancellationPending check ends the worker without a second report.
                        if (qtyToWrite > 0 && programmed.Count >= qtyToWrite)
                        {
                            StopWorker();

                            if (failCount > 0)
                            {
                                // With one handled tag, the message depends on why it failed. A
                                // broken tag with no protected device gets no message, only
                                // WriteTaskMemoryFailed.
                                if (programmed.Count == 1)
                                {
                                    if (isProtectedCount > 0)
                                    {
                                        listener?.WriteTaskFailMessage("WritingProtectedNFCError");
                                    }
                                    else if (programmedDevice.State == Device.States.incorrect)
                                    {
                                        listener?.WriteTaskFailMessage("WritingIncorrectDevice");
                                    }
                                    else if (programmedDevice.State == Device.States.isMismatch)
                                    {
                                        listener?.WriteTaskFailMessage("WritingMismatchDriver");
                                    }
                                }
                                else
                                {
                                    listener?.WriteTaskFailMessage("WritingNFCError");
                                }

                                listener?.WriteTaskMemoryFailed();
                            }
                            else
                            {
                                listener?.WriteTaskMemorySuccess(programmed.Count);
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the three counters from zero on each call. A device counts as failed when
        /// broken, isProtected, isMismatch or incorrect, and the protected and mismatch counts are
        /// subsets of failCount.
        /// </summary>
        private void CalculateFailedDrivers()
        {
            this.failCount = 0;
            this.isProtectedCount = 0;
            this.isMismatchCount = 0;

            foreach (Device dev in Devices.Instance.GetDevices())
            {
                if (dev.State == Device.States.broken
                    || dev.State == Device.States.isProtected
                    || dev.State == Device.States.isMismatch
                    || dev.State == Device.States.incorrect)
                {
                    this.failCount++;
                    if (dev.State == Device.States.isProtected)
                    {
                        this.isProtectedCount++;
                    }
                    if (dev.State == Device.States.isMismatch)
                    {
                        this.isMismatchCount++;
                    }
                }
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors thrown in DoWork, including the invalid-state exception, are written to the
            // console and reported to the listener as a failed write.
            if (e.Error != null)
            {
                Console.WriteLine(e.Error.Message);
                Console.WriteLine(e.Error.StackTrace);
                listener?.WriteTaskMemoryFailed();
            }
            else
            {
            }

            // StopSession and HFOff run on every completion, whether it came from success,
            // failure, cancellation or an exception.
            Devices.Instance.StopSession();
            myInterface.HFOff();
            // Clearing listener makes later Abort reports no-ops, since every listener call here
            // uses the null-conditional operator.
            listener = null;
        }

        /// <summary>
        /// Works on a new Device built from the tag's IC rather than on the inventory Device. It
        /// returns that Device in a final state (programmed, incorrect, isMismatch, isProtected or
        /// broken), or null when no repository backup exists at the write step.
        /// </summary>
        private Device ProcessDevice(Device tag)
        {
            Device dev = new Device(Ea, tag.Ic);
            dev.State = Device.States.unresolved;
            while (true)
            {
                Ea.GetEvent<ErrorLogEvent>().Publish("");

                switch (dev.State)
                {
                    case Device.States.unresolved:
                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in unresolved state");
                        // A header that cannot be read makes the tag incorrect right away, with no
                        // fix attempt.
                        if (!NfcReadHeader.Read(Ea, this.myInterface, dev))
                        {
                            dev.State = Device.States.incorrect;
                            return dev;
                        }
                        dev.State = Device.States.unread;
                        break;

                    case Device.States.unread:
                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in unread state");

                        // A failed read stays in unread and is retried. Only when
                        // InvalidCrcCounter exceeds MaxInvalidCrcCounter (3) does the device move
                        // to fix, with that counter reset.
                        if (!NfcReadData.Read(Ea, this.myInterface, dev))
                        {
                            if (dev.InvalidCrcCounter > MaxInvalidCrcCounter)
                            {
                                dev.InvalidCrcCounter = 0;
                                dev.State = Device.States.fix;
                            }
                        }
                        else
                        {
                            // A tag whose Nc differs from the source's is returned as isMismatch
                            // before anything is stored or written.
                            if (!this.sourceDevice.Nc.Equals(dev.Nc))
                            {
                                dev.State = Device.States.isMismatch;
                                return dev;
                            }

                            // The tag's memory is backed up before the copy changes it, so the
                            // existence check before writing and the fix state can find it.
                            NSDeviceRepository.DeviceRepository.Instance.Store(dev);
                            dev.Features.UpdateUnLock();
                            // A Protected result returns the tag as isProtected, and any other
                            // result moves on to the write.
                            DeviceCopier.CopyReturnCode rVal = DeviceCopier.Copy(this.sourceDevice.Features, dev.Features);
                            if (rVal == DeviceCopier.CopyReturnCode.Protected)
                            {
                                dev.State = Device.States.isProtected;
                                return dev;
                            }

                            dev.State = Device.States.unprogrammed;
                        }
                        break;

                    case Device.States.unprogrammed:
                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in unprogrammed state");
                        // Without the backup stored earlier, the write is not attempted and the
                        // tag is left for the next round.
                        if (NSDeviceRepository.DeviceRepository.Instance.Exists(dev) == false)
                        {
                            return null;
                        }
                        else if (!NfcWriteData.Write(Ea, this.myInterface, dev, false))
                        {
                            dev.State = Device.States.fix;
                        }
                        else
                            dev.State = Device.States.unverified;

                        break;

                    case Device.States.unverified:
                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in unverified state");

                        // Verification re-reads the written data, and read failures follow the
                        // same CRC counting rule as unread.
                        if (!NfcReadData.Read(Ea, this.myInterface, dev))
                        {
                            if (dev.InvalidCrcCounter > MaxInvalidCrcCounter)
                            {
                                dev.InvalidCrcCounter = 0;
                                dev.State = Device.States.fix;
                            }
                            break;
                        }

                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in programmed state");
                        dev.State = Device.States.programmed;
                        // Only a verified tag has its backup deleted, and every failure path after
                        // the store leaves it in the repository.
                        NSDeviceRepository.DeviceRepository.Instance.Delete(dev);
                        return dev;

                    case Device.States.fix:
                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in fix state");

                        // FixCounter grows only when a restore write fails, and a successful
                        // restore goes back to unread without counting. Starting from 0, six
                        // failed writes take it to 6, so the seventh pass returns broken.
                        if (dev.FixCounter > MaxFixCounter)
                        {
                            dev.FixCounter = 0;
                            dev.State = Device.States.broken;
                            return dev;
                        }

                        // A repository backup is preferred. Without one, ST25DV02KW1 and
                        // ST25DV02KW2 restore from their own backup features and refresh the CRC,
                        // while other ICs are broken.
                        if (NSDeviceRepository.DeviceRepository.Instance.Exists(dev))
                        {
                            NSDevice.NSMemory.Memory mem = NSDeviceRepository.DeviceRepository.Instance.Restore(dev);

                            if (mem != null)
                            {
                                dev.IcMemory.SetMemory(mem);
                                Console.Out.WriteLine(dev.IcMemory.Print());
                                if (!NfcWriteData.Write(Ea, this.myInterface, dev, true))
                                {
                                    dev.FixCounter++;
                                    break;
                                }

                                dev.State = Device.States.unread;
                            }
                            else
                            {
                                dev.State = Device.States.broken;
                                Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in broken state. mem == null");

                                
                                return dev;
                            }
                        }
                        else
                        {
                            if (dev.Ic.Name.Equals("ST25DV02KW1") || dev.Ic.Name.Equals("ST25DV02KW2"))
                            {
                                dev.Features.RestoreFromBackup();
                                dev.Features.UpdateCrc();
                                if (!NfcWriteData.Write(Ea, this.myInterface, dev, true))
                                {
                                    dev.FixCounter++;
                                    break;
                                }

                                dev.State = Device.States.unread;
                            }
                            else
                            {
                                dev.State = Device.States.broken;
                                Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in broken state. No restore file");
                                return dev;
                            }
                        }
                        break;

                    default:
                        Ea.GetEvent<ErrorLogEvent>().Publish("[" + dev.Uuid + "] is in no define state!");
                        // BackgroundWorker hands this exception to RunWorkerCompleted, where it is
                        // printed and reported as a failed write.
                        throw new Exception("Nieprawidlowy stan device: " + dev.State);
                }
            }
        }

        /// <summary>
        /// Only requests cancellation and clears the listener's inventory count. DoWork checks
        /// CancellationPending at the start of each round and before each tag.
        /// </summary>
        private void StopWorker()
        {
            listener?.WriteTaskInventory(0);
            if (this.worker != null)
            {
                this.worker.CancelAsync();
            }
        }

        /// <summary>
        /// Both thresholds use a strict greater-than, so FixCounter and InvalidCrcCounter must
        /// exceed these values before the state changes.
        /// </summary>
        private static int MaxFixCounter = 5;
        private static int MaxInvalidCrcCounter = 3;

        /// <summary>
        /// Stops the worker and reports the outcome at once from the current counts, using the same
        /// message rules as the finish in DoWork. programmedDevice may still be null here, hence
        /// the null-conditional checks. For example, an abort with no handled tags and no failing
        /// devices reports success with a count of 0.
        /// </summary>
        public void Abort()
        {
            StopWorker();

            CalculateFailedDrivers();

            if (failCount > 0)
            {
                if (programmed.Count == 1)
                {
                    if (isProtectedCount > 0)
                    {
                        listener?.WriteTaskFailMessage("WritingProtectedNFCError");
                    }
                    else if (programmedDevice?.State == Device.States.incorrect)
                    {
                        listener?.WriteTaskFailMessage("WritingIncorrectDevice");
                    }
                    else if (programmedDevice?.State == Device.States.isMismatch)
                    {
                        listener?.WriteTaskFailMessage("WritingMismatchDriver");
                    }
                }
                else
                {
                    listener?.WriteTaskFailMessage("WritingNFCError");
                }

                listener?.WriteTaskMemoryFailed();
            }
            else
            {
                listener?.WriteTaskMemorySuccess(programmed.Count);
            }


        }
    }
    #endregion
}
