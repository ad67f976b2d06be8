/*
 * Maintains a per-product trial record in a file and reports the trial length and any extra days
 * to grant as one packed int. CheckLicenseWithMutex serializes callers on a named mutex and calls
 * UpdateTrialState. UpdateTrialState reads the file through TryReadTrialRecords, compares the
 * stored dates with the clock and with the newest profile-file timestamp from GetProfileTime, and
 * may rewrite the file with a new last-run value. The file is masked with two XOR keys: one from
 * registry text hashed by GetMachineKey, one from the assembly's public key, which also decodes
 * the names of the framework members reached by reflection. A background path starts when
 * something reflects into StartChecks; RunChecks finds a shared four-slot object array and every
 * five minutes runs TrialWorker.RunLicenseLoop, which stores the result in slot 0 and its hash in
 * resultHash.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Devart.Shell.Common;

namespace TrialLicensing {
    /// <summary>
    /// Static holder for the whole trial mechanism; InvokeGuidStaticMethod and
    /// CheckLicenseWithMutex are its only non-private entry points.
    /// </summary>
    internal static class LicenseGuard
    {
        #region Constants
        /// <summary>
        /// 864,000,000,000 divided by 86,400 seconds is 10,000,000 per second, so one tick is 100
        /// nanoseconds; UpdateTrialState divides trial ticks by this to get whole days.
        /// </summary>
        private static long TicksPerDay = 864000000000L; // 1 day
        /// <summary>
        /// Fallback when the stored trial length is zero; it is 30 times TicksPerDay, so the packed
        /// result then reports 30 in bits 16-24.
        /// </summary>
        private static long DefaultTrialTicks = 25920000000000L; // 30 days

        // Fields
        private static long lastCheckTicks;
        /// <summary>
        /// Hash of the latest packed result, written by TrialWorker.RunLicenseLoop on a worker
        /// thread; volatile so other threads read the newest value rather than a cached one.
        /// </summary>
        private static volatile int resultHash;
        /// <summary>
        /// The shared four-slot object[] field located by FindStateField; it is set once in
        /// RunChecks and then read and written by every RunLicenseLoop run.
        /// </summary>
        private static FieldInfo stateField;

        // Internal constants
        private static readonly string AssemblyPropertyName = Encoding.UTF8.GetString(new byte[] { 0x41, 0x73, 0x73, 0x65, 0x6D, 0x62, 0x6C, 0x79 }); // Assembly
        private static readonly string GetNameMethodName = Encoding.UTF8.GetString(new byte[] { 0x47, 0x65, 0x74, 0x4E, 0x61, 0x6D, 0x65 }); // GetName
        private static readonly string GetPublicKeyMethodName = Encoding.UTF8.GetString(new byte[] { 0x47, 0x65, 0x74, 0x50, 0x75, 0x62, 0x6C, 0x69, 0x63, 0x4B, 0x65, 0x79 }); // GetPublicKey

        // Encoded constants
        private static readonly string GetTypeMethodName = DecodeName(new byte[] { 0x47, 0x41, 0x74, 0x54, 0x7D, 0xF0, 0x65 });
        private static readonly string IntervalTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x54, 0xFD, 0x6D, 0x65, 0x53, 0x76, 0x63, 0x6E });
        private static readonly string DaysPropertyName = DecodeName(new byte[] { 0x44, 0x45, 0x79, 0x73 });
        private static readonly string DateTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x44, 0xF5, 0x74, 0x65, 0x54, 0x6F, 0x6F, 0x65 });
        private static readonly string MinValueFieldName = DecodeName(new byte[] { 0x4D, 0x4D, 0x6E, 0x56, 0x65, 0xEC, 0x75, 0x65 });
        private static readonly string NowPropertyName = DecodeName(new byte[] { 0x4E, 0x4B, 0x77 });
        private static readonly string YearPropertyName = DecodeName(new byte[] { 0x59, 0x41, 0x61, 0x72 });
        private static readonly string MonthPropertyName = DecodeName(new byte[] { 0x4D, 0x4B, 0x6E, 0x74, 0x6C });
        private static readonly string DayPropertyName = DecodeName(new byte[] { 0x44, 0x45, 0x79 });
        private static readonly string HourPropertyName = DecodeName(new byte[] { 0x48, 0x4B, 0x75, 0x72 });
        private static readonly string MinutePropertyName = DecodeName(new byte[] { 0x4D, 0x4D, 0x6E, 0x75, 0x70, 0xE5 });
        private static readonly string TicksPropertyName = DecodeName(new byte[] { 0x54, 0x4D, 0x63, 0x6B, 0x77 });
        private static readonly string CompareMethodName = DecodeName(new byte[] { 0x43, 0x4B, 0x6D, 0x70, 0x65, 0xF2, 0x65 });
        private static readonly string StreamTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x49, 0xDB, 0x2E, 0x46, 0x69, 0x6A, 0x67, 0x53, 0x74, 0x72, 0x41, 0x61, 0x6D });
        private static readonly string WriteMethodName = DecodeName(new byte[] { 0x57, 0x56, 0x69, 0x74, 0x61 });
        private static readonly string ReadMethodName = DecodeName(new byte[] { 0x52, 0x41, 0x61, 0x64 });
        private static readonly string SeekMethodName = DecodeName(new byte[] { 0x53, 0x41, 0x65, 0x6B });
        private static readonly string CloseMethodName = DecodeName(new byte[] { 0x43, 0x48, 0x6F, 0x73, 0x61 });
        private static readonly string LengthPropertyName = DecodeName(new byte[] { 0x4C, 0x41, 0x6E, 0x67, 0x70, 0xE8 });
        private static readonly string ExistsMethodName = DecodeName(new byte[] { 0x45, 0x5C, 0x69, 0x73, 0x70, 0xF3 });
        private static readonly string FileTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x49, 0xDB, 0x2E, 0x46, 0x69, 0x6A, 0x67 });
        private static readonly string GetAttributesMethodName = DecodeName(new byte[] { 0x47, 0x41, 0x74, 0x41, 0x70, 0xF4, 0x72, 0x69, 0xF6, 0x75, 0x74, 0x65, 0x75 });
        private static readonly string SetAttributesMethodName = DecodeName(new byte[] { 0x53, 0x41, 0x74, 0x41, 0x70, 0xF4, 0x72, 0x69, 0xF6, 0x75, 0x74, 0x65, 0x75 });
        private static readonly string GetLastWriteTimeMethodName = DecodeName(new byte[] { 0x47, 0x41, 0x74, 0x4C, 0x65, 0xF3, 0x74, 0x57, 0xE6, 0x69, 0x74, 0x65, 0x52, 0x6B, 0x6D, 0x65 });
        private static readonly string GetLastAccessTimeMethodName = DecodeName(new byte[] { 0x47, 0x41, 0x74, 0x4C, 0x65, 0xF3, 0x74, 0x41, 0xF7, 0x63, 0x65, 0x73, 0x75, 0x56, 0x69, 0x6D, 0x65 });
        private static readonly string GetCreationTimeMethodName = DecodeName(new byte[] { 0x47, 0x41, 0x74, 0x43, 0x76, 0xE5, 0x61, 0x74, 0xFD, 0x6F, 0x6E, 0x54, 0x6F, 0x6F, 0x65 });
        private static readonly string PathTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x49, 0xDB, 0x2E, 0x50, 0x61, 0x72, 0x6A });
        private static readonly string DirectoryTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x49, 0xDB, 0x2E, 0x44, 0x69, 0x74, 0x67, 0x63, 0x74, 0x6F, 0x56, 0x79 });
        private static readonly string CombineMethodName = DecodeName(new byte[] { 0x43, 0x4B, 0x6D, 0x62, 0x6D, 0xEE, 0x65 });
        private static readonly string GetParentMethodName = DecodeName(new byte[] { 0x47, 0x41, 0x74, 0x50, 0x65, 0xF2, 0x65, 0x6E, 0xE0 });
        private static readonly string FullNamePropertyName = DecodeName(new byte[] { 0x46, 0x51, 0x6C, 0x6C, 0x4A, 0xE1, 0x6D, 0x65 });
        private static readonly string IoExceptionTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x49, 0xDB, 0x2E, 0x49, 0x4F, 0x43, 0x7A, 0x63, 0x65, 0x70, 0x50, 0x69, 0x6F, 0x3C });
        private static readonly string SecurityExceptionTypeName = DecodeName(new byte[] { 0x53, 0x5D, 0x73, 0x74, 0x61, 0xED, 0x2E, 0x53, 0xF1, 0x63, 0x75, 0x72, 0x6F, 0x76, 0x79, 0x2E, 0x53, 0x41, 0x63, 0x75, 0x20, 0x3A, 0x35, 0x48, 0x45, 0x7C, 0x63, 0x65, 0x71, 0x74, 0x68, 0x6F, 0x97 });
        /// <summary>
        /// Plain file name that TryGetProfileFile joins to each candidate folder searched by
        /// GetProfileTime.
        /// </summary>
        private static readonly string ProfileFileName = Encoding.UTF8.GetString(new byte[] { 0x6E, 0x74, 0x75, 0x73, 0x65, 0x72, 0x2E, 0x64, 0x61, 0x74 }); // ntuser.dat
        #endregion

        #region Ticks
        /// <summary>
        /// Builds the candidate path into profileFile whether or not the file exists, so after a
        /// failed probe profileFile holds the last path tried; the return value is only the
        /// existence test.
        /// </summary>
        private static bool TryGetProfileFile(string folder, ref string profileFile) {
            // Return value
            bool exists;

            // Var instructions
            profileFile = CombinePath(folder, ProfileFileName);
            exists = FileExists(profileFile);

            // Return value
            return exists;
        }

        /// <summary>
        /// Reads the trial file and uses the stored dates and the clock to decide whether to grant
        /// extra days and whether to rewrite the file. It packs extra days into bits 0-8 and trial
        /// days into bits 16-24, each masked to 0..511. Example: a default 30-day trial with 5
        /// extra days gives 5 | (30 &lt;&lt; 16) = 1966085. A missing, short or unparsable file
        /// gives 0 extra days and 30 trial days.
        /// </summary>
        private static int UpdateTrialState(Guid productId, Guid versionId, string trialFilePath)
        {
            // Size in bytes of the first record; the reader rejects any file whose first record
            // has another size.
            const int marker = 68;

            object startDate;
            object finishDate;
            object lastRunDate;
            long trialTicks;
            long extraDays;
            bool shouldWrite;
            List<KeyValuePair<int, byte[]>> records;

            object now;
            object profileTime;

            // Start at the minimum date value and change only when TryReadTrialRecords succeeds.
            startDate = GetMinDate();
            finishDate = GetMinDate();
            lastRunDate = GetMinDate();
            trialTicks = 0x0;
            extraDays = 0x0;
            shouldWrite = false;
            records = null;

            now = GetNow();
            profileTime = GetProfileTime();

            // Both times are cut to whole minutes, so the date comparisons below ignore seconds.
            now = TruncateToMinute(now);
            profileTime = TruncateToMinute(profileTime);

            // Machine-specific XOR key. The rewrite below always masks with this key, even when
            // the file was read with the fallback key.
            byte[] signatureBytes = GetMachineKey();
            try
            {
                object trialStream = null;

                // For a missing file the stream stays null, which skips parsing and makes
                // CloseStream do nothing.
                if (FileExists(trialFilePath))
                {
                    trialStream = OpenForRead(trialFilePath);
                } 

                try
                {
                    // Files shorter than 48 bytes are treated as absent.
                    if (trialStream != null && GetStreamLength(trialStream) >= 48)
                    {
                        // The first parse uses the machine key and, if it fails, the fallback key
                        // cut from the public key is tried. TryReadTrialRecords assigns the refs
                        // only after every check passes, so a failed first attempt leaves them at
                        // their defaults for the second.
                        if (TryReadTrialRecords(trialStream, signatureBytes, ref startDate, ref finishDate, ref lastRunDate, ref trialTicks, productId, versionId, out records)
                            || TryReadTrialRecords(trialStream, GetFallbackKey(), ref startDate, ref finishDate, ref lastRunDate, ref trialTicks, productId, versionId, out records))
                        {
                            // True when the previous call to this method ended less than 1000
                            // ticks ago (0.1 ms at TicksPerDay's scale); zero means there was no
                            // earlier call in this process.
                            bool recentlyChecked = lastCheckTicks != 0 && GetTicks(GetNow()) - lastCheckTicks < 1000;

                            if (!recentlyChecked)
                            {
                                // Samples the clock around a 25 ms sleep, which is 250,000 ticks
                                // at that scale. If fewer than 100,000 ticks pass, the flag is
                                // also set and the extra-day branch is skipped.
                                long ticks = GetTicks(GetNow());
                                Thread.Sleep(25);
                                recentlyChecked = GetTicks(GetNow()) - ticks < 100000;
                            }

                            // Extra days need the clock test to have passed, the stored last run
                            // before the stored finish, and the profile time not after now, at or
                            // after the last run and strictly before the finish. Otherwise the
                            // file is rewritten only when now is not before the profile time and
                            // is before the stored last run.
                            if (!recentlyChecked && CompareDates(lastRunDate, finishDate) < 0 && CompareDates(now, profileTime) >= 0 && CompareDates(profileTime, lastRunDate) >= 0 && CompareDates(profileTime, finishDate) < 0)
                            {
                                // 863,400,000,000 ticks is one day minus one minute, added before
                                // whole days are taken so that a partial day counts: a gap of 2
                                // days 3 hours becomes 3 days 2 hours 59 minutes and gives 3,
                                // while exactly 2 days becomes 2 days 23 hours 59 minutes and
                                // gives 2.
                                extraDays = TicksToDays(GetTicks(finishDate) - GetTicks(profileTime) + 863400000000L);
                                shouldWrite = true;
                            }
                            else
                                shouldWrite = (CompareDates(now, profileTime) >= 0 && CompareDates(now, lastRunDate) < 0);
                        }
                    }
                }
                finally
                {
                    // Runs even when parsing throws; a null stream is ignored.
                    CloseStream(trialStream);
                }
            } catch (Exception e)
            {
                // Swallows ArgumentException and its subclasses, and exceptions whose exact type
                // equals the resolved IO or security type; subclasses of those two still
                // propagate. This relies on the reflection helpers unwrapping
                // TargetInvocationException.
                if (!(e is ArgumentException) && e.GetType() != GetIoExceptionType() && e.GetType() != GetSecurityExceptionType())
                    throw;
            }

            try
            {
                // shouldWrite is set only after a successful parse, so here records is non-null
                // and records[0] holds the 68-byte first record.
                if (shouldWrite)
                {
                    // The output is a random buffer that the header, the record chain and the end
                    // marker overwrite. Its last four bytes hold the masks for the two header
                    // values and lie inside a reserved 8-byte tail.
                    byte[] randomData = CreateRandomBuffer();
                    int totalSize = randomData.Length;
                    // Puts the first record in the second quarter of the buffer. For 800 bytes
                    // this is 200 + |TickCount| % 200, so 200 to 399.
                    int startOffset = (totalSize >> 2) + Math.Abs(Environment.TickCount) % (totalSize >> 2);

                    // Both header values are XORed with 16-bit little-endian masks taken from the
                    // buffer's last four bytes; TryReadTrialRecords reads those masks back as
                    // size2 and size1.
                    ushort sizeValue = (ushort)(marker ^ (randomData[totalSize - 3] << 8 | randomData[totalSize - 4]));
                    ushort startOffsetValue = (ushort)(startOffset ^ (randomData[totalSize - 1] << 8 | randomData[totalSize - 2]));

                    // Stores the later of the profile time and the stored last run, so the
                    // recorded last run never moves backwards.
                    long lastRun = GetTicks(profileTime);
                    if (GetTicks(lastRunDate) > lastRun)
                        lastRun = GetTicks(lastRunDate);

                    // Bytes 0-1 hold the masked start offset, the masked record size sits at 2 +
                    // startOffset, and the first record follows at 4 + startOffset.
                    WriteInt16(randomData, 0, startOffsetValue);
                    WriteInt16(randomData, 2 + startOffset, sizeValue);

                    int offset = 2 + startOffset + 2;
                    byte[] currentRecord = records[0].Value;

                    // In the first record, offsets 0 and 16 hold the product and version GUIDs;
                    // 32, 40, 48 and 56 hold the start, trial-length, finish and last-run ticks;
                    // and 64 holds the checksum. Only the last-run value changes here.
                    WriteInt64(currentRecord, 56, lastRun);

                    // The checksum covers the first 64 bytes plus startOffset, which matches the
                    // reader's ComputeChecksum + sz1, so the stored value changes whenever the
                    // record moves.
                    int crc = ComputeChecksum(currentRecord, 0, marker - 4) + startOffset;
                    WriteInt32(currentRecord, marker - 4, crc);

                    CopyBytes(randomData, offset, currentRecord, marker);

                    // Reserved spans as (start, length): the two header bytes, the eight-byte
                    // tail, and the first record together with its size field before it and its
                    // two-byte link after it.
                    List<KeyValuePair<int, int>> holeMap = new List<KeyValuePair<int, int>>();
                    holeMap.Add(new KeyValuePair<int, int>(0, 2));
                    holeMap.Add(new KeyValuePair<int, int>(totalSize - 8, 8));
                    holeMap.Add(new KeyValuePair<int, int>(offset - 2, 2 + marker + 2));

                    // offset now points at the two-byte link slot that follows the first record.
                    offset += marker;

                    // Every further record read from the file goes to a random place and is linked
                    // from the slot after the previous record.
                    Random random = new Random(Environment.TickCount);
                    for (int i = 1; i < records.Count; ++i)
                    {
                        int size = records[i].Key;
                        byte[] recordBytes = records[i].Value;
                        int offsetForWrite;
                        bool holeIsAvailable;
                        do
                        {
                            // Candidates fall in [4, totalSize - 8). A candidate is rejected if
                            // its start, or the point past its size field, data and link, lies
                            // inside any reserved span, and drawing repeats until one passes.
                            offsetForWrite = random.Next(4, totalSize - 8);

                            holeIsAvailable = true;
                            for (int j = 0; j < holeMap.Count; j++)
                            {
                                int holeOffsetStart = holeMap[j].Key;
                                int holeOffsetEnd = holeOffsetStart + holeMap[j].Value;

                                if (offsetForWrite >= holeOffsetStart && offsetForWrite < holeOffsetEnd ||
                                    offsetForWrite + 2 + size + 2 >= holeOffsetStart && offsetForWrite + 2 + size + 2 < holeOffsetEnd)
                                {
                                    holeIsAvailable = false;
                                    break;
                                }
                            }
                        } while (!holeIsAvailable);

                        holeMap.Add(new KeyValuePair<int, int>(offsetForWrite - 2, 2 + size + 2));

                        // Writes the new record's position into the previous link slot, then
                        // writes the size and the data at that position; the reader follows the
                        // same chain.
                        WriteInt16(randomData, offset, offsetForWrite);
                        offset = offsetForWrite;

                        WriteInt16(randomData, offset, size);
                        offset += 2;

                        CopyBytes(randomData, offset, recordBytes, size);
                        offset += size;
                    }

                    // -1 is stored as 0xFFFF, which reads as 65535. That is above size - 8 for any
                    // buffer of at most 953 bytes, so the reader's loop ends here.
                    WriteInt16(randomData, offset, -1); // End marker of data 
                    // Every byte is masked by its position: index i uses key[i % key.Length] for
                    // both keys, the same scheme the reader applies through keyOffset, so reading
                    // undoes both passes.
                    XorWithKey(randomData, 0, totalSize, 0, signatureBytes);
                                        
                    XorWithKey(randomData, 0, totalSize, 0, GetPublicKey());

                    // Do several attempts to open file for write access
                    try
                    {
                        // Up to three attempts, 200 ms apart, each clearing the attribute bit
                        // first. The third failure throws OperationCanceledException, which the
                        // outer empty catch absorbs, so a failed write leaves the returned value
                        // unchanged.
                        for (int i = 0; i < 3; ++i)
                        {
                            try
                            {
                                ClearReadOnly(trialFilePath);
                                object fileStream = OpenForWrite(trialFilePath);
                                WriteStream(fileStream, randomData, 0, totalSize);
                                CloseStream(fileStream);
                                break;
                            }
                            catch {
                                if (i == 2)
                                    throw new OperationCanceledException();
                                Thread.Sleep(200);
                            }
                        }
                    }
                    catch { } // ignore
                }
            } catch (Exception e)
            {
                if (!(e is ArgumentException) && e.GetType() != GetIoExceptionType() && e.GetType() != GetSecurityExceptionType())
                    throw;

                // When the write path throws one of the swallowed exception types, no extra days
                // are reported.
                extraDays = 0x0;
            }

            // Zero means no trial length was read, so the 30-day default applies.
            if (trialTicks == 0)
                trialTicks = DefaultTrialTicks;

            // Records when this call ended, for the 1000-tick test on the next call.
            lastCheckTicks = GetTicks(GetNow());

            // Trial days above 511 wrap through the 0x1FF mask: 600 days is reported as 88.
            return (int)((extraDays & 0x1FF) | ((trialTicks / TicksPerDay & 0x1FF) << 16));
        }

        /// <summary>
        /// Parses a masked trial file. It unmasks the two header masks from the last four bytes,
        /// reads the start offset from bytes 0-1, checks the first record's size, GUIDs and
        /// checksum, then follows the link chain to collect further records. It returns false on
        /// any mismatch without assigning the ref outputs; on true, records[0] is the first record
        /// and the rest follow in chain order. The caller ensures the file has at least 48 bytes.
        /// </summary>
        private static bool TryReadTrialRecords(object stream, byte[] signatureBytes, ref object startDate, ref object finishDate, ref object lastRunDate, ref long days, Guid productId, Guid versionId, out List<KeyValuePair<int, byte[]>> records) {
            records = null;
            byte[] publicKey = GetPublicKey();
            byte[] recordData = new byte[68];
            long size = GetStreamLength(stream);
            // Each unmasking passes the absolute file position as keyOffset, matching the writer,
            // which masks the whole buffer from offset 0.
            int position = (int)size - 4;

            SeekStream(stream, position, 0);
            ReadStream(stream, recordData, 0, 4);
            XorWithKey(recordData, 0, 4, position, signatureBytes);
            XorWithKey(recordData, 0, 4, position, publicKey);

            // size1 unmasks the start offset and size2 unmasks the first record's size, as
            // UpdateTrialState lays them down.
            ushort size1 = (ushort)ReadInt16(recordData, 2);
            ushort size2 = (ushort)ReadInt16(recordData, 0);

            SeekStream(stream, 0, 0);
            ReadStream(stream, recordData, 0, 2);
            XorWithKey(recordData, 0, 2, 0x0, signatureBytes);
            XorWithKey(recordData, 0, 2, 0x0, publicKey);

            int sz1 = (ushort)ReadInt16(recordData, 0) ^ size1;

            // The start offset plus the 68-byte record and an 8-byte tail must fit in the file;
            // for an 800-byte file, sz1 can be at most 724.
            if ((sz1 + 68 + 8) > size)
                return false;

            // Start read record
            position = 2 + sz1;

            SeekStream(stream, position, 0);
            ReadStream(stream, recordData, 0, 2);
            XorWithKey(recordData, 0, 2, position, signatureBytes);
            XorWithKey(recordData, 0, 2, position, publicKey);

            // The unmasked size must be 68, the only first-record size the writer produces.
            int sz2 = (ushort)ReadInt16(recordData, 0) ^ size2;
            // Check Marker 

            if (sz2 != 68)
                return false;

            position = 2 + sz1 + 2;

            SeekStream(stream, position, 0);
            ReadStream(stream, recordData, 0, sz2);
            XorWithKey(recordData, 0, sz2, position, signatureBytes);
            XorWithKey(recordData, 0, sz2, position, publicKey);

            // GUIDs are rebuilt with Guid's byte-array constructor, the inverse of the ToByteArray
            // layout used by WriteGuid.
            if (ReadGuid(recordData, 0) != productId)
                return false;

            if (ReadGuid(recordData, 16) != versionId)
                return false;

            // Check CRC
            int storedCrc = ReadInt32(recordData, sz2 - 4);
            // Same rule as the writer: the checksum of the first 64 bytes plus the start offset
            // must equal the int stored at offset 64.
            int crc = ComputeChecksum(recordData, 0, sz2 - 4) + sz1;

            if ((storedCrc ^ crc) != 0)
                return false;

            // The outputs are assigned only after all checks pass; days receives the raw
            // trial-length ticks, not a day count.
            startDate = CreateDate(ReadInt64(recordData, 32));
            days = ReadInt64(recordData, 40);
            finishDate = CreateDate(ReadInt64(recordData, 48));
            lastRunDate = CreateDate(ReadInt64(recordData, 56));

            records = new List<KeyValuePair<int, byte[]>>();
            records.Add(new KeyValuePair<int, byte[]>(sz2, recordData)); // Add first record

            byte[] size16 = new byte[16];

            // Read other records
            position += sz2;

            // The stream sits just past the previous record, where its two-byte link slot is, and
            // position tracks the same offset for unmasking.
            while (true)
            {
                ReadStream(stream, size16, 0, 2);
                XorWithKey(size16, 0, 2, position, signatureBytes);
                XorWithKey(size16, 0, 2, position, publicKey);

                int value1 = (ushort)ReadInt16(size16, 0);

                // A link below 4, or at or past size - 8, ends the chain; the writer's -1 end
                // marker reads as 65535 and ends it this way.
                if (value1 < 4 || value1 >= size - 8)
                    break;

                position = value1; // Check marker
                SeekStream(stream, value1, 0);
                ReadStream(stream, size16, 0, 2);
                XorWithKey(size16, 0, 2, position, signatureBytes);
                XorWithKey(size16, 0, 2, position, publicKey);

                int recordSize = (ushort)ReadInt16(size16, 0);

                // A record that would run past size - 6 from its start also ends the chain, which
                // keeps reads inside the file.
                if (recordSize >= size - value1 - 6)
                    break;

                position += 2; // Read record
                // A fresh array each time keeps records[0] from being overwritten, because the
                // list stores array references.
                recordData = new byte[recordSize];
                ReadStream(stream, recordData, 0, recordSize);
                XorWithKey(recordData, 0, recordSize, position, signatureBytes);
                XorWithKey(recordData, 0, recordSize, position, publicKey);
                records.Add(new KeyValuePair<int, byte[]>(recordSize, recordData)); // Add other records
                position += recordSize;
            }

            return true;
        }

        /// <summary>
        /// Returns the latest of the current time and the write, access and creation times of the
        /// first profile file found. Candidates, in order, are the parent and grandparent of the
        /// roaming application-data folder, then the parent and grandparent of the local one. The
        /// ternaries stop probing at the first hit, and with no file found the current time is
        /// returned.
        /// </summary>
        private static object GetProfileTime() {
            // Local variables
            string folder = GetParentPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            string profileFile = null;
            bool found = TryGetProfileFile(folder, ref profileFile);

            // Ternary operator
            found = found ? found : TryGetProfileFile(folder = GetParentPath(folder), ref profileFile);
            found = found ? found : TryGetProfileFile(folder = GetParentPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)), ref profileFile);
            found = found ? found : TryGetProfileFile(folder = GetParentPath(folder), ref profileFile);

            // Local variables
            object now = GetNow(),
                latest = now;

            if (found)
            {
                latest = GetLastWriteTime(profileFile);
                object fileTime = GetLastAccessTime(profileFile);

                if (CompareDates(fileTime, latest) > 0)
                    latest = fileTime;

                fileTime = GetCreationTime(profileFile);

                if (CompareDates(fileTime, latest) > 0)
                    latest = fileTime;
            }

            // The result is never earlier than the now taken above, so older file times cannot
            // lower it.
            return CompareDates(now, latest) < 0 ? latest : now;
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Little-endian, low byte first. The result is a signed short, so callers cast it to
        /// ushort for sizes and offsets.
        /// </summary>
        private static short ReadInt16(byte[] data, int offset) {
            return (short)(data[offset + 0x1] << 8 | data[offset]);
        }

        private static int ReadInt32(byte[] data, int offset) {
            // The ushort casts prevent sign extension: bytes FF FF 00 00 give -1 from ReadInt16
            // but 0x0000FFFF here.
            return (int)((ushort)ReadInt16(data, offset) | (ushort)ReadInt16(data, offset + 2) << 16);
        }

        private static long ReadInt64(byte[] data, int offset) {
            // The uint casts keep the low half from sign-extending into the upper 32 bits.
            return (long)((uint)ReadInt32(data, offset) | ((ulong)(uint)ReadInt32(data, offset + 4) << 32));
        }

        private static Guid ReadGuid(byte[] data, int offset) {
            byte[] guidBytes = new byte[16];

            for (int i = 0x0; i < 0x10; i++)
                guidBytes[i] = data[offset + i];

            return new Guid(guidBytes);
        }

        /// <summary>
        /// Writes the low 16 bits, low byte first; -1 becomes FF FF, which the reader sees as
        /// 65535.
        /// </summary>
        private static void WriteInt16(byte[] data, int offset, int value) {
            data[offset] = (byte)(value & 0xFF);
            data[offset + 0x1] = (byte)(value >> 8 & 0xFF);
        }

        private static void WriteInt32(byte[] data, int offset, int value) {
            data[offset] = (byte)(value & 0xFF);
            data[offset + 0x1] = (byte)(value >> 8 & 0xFF);
            data[offset + 0x2] = (byte)(value >> 16 & 0xFF);
            data[offset + 0x3] = (byte)(value >> 24 & 0xFF);
        }

        private static void WriteInt64(byte[] data, int offset, long value) {
            data[offset] = (byte)(value & 0xFF);
            data[offset + 0x1] = (byte)(value >> 8 & 0xFF);
            data[offset + 0x2] = (byte)(value >> 16 & 0xFF);
            data[offset + 0x3] = (byte)(value >> 24 & 0xFF);
            data[offset + 0x4] = (byte)(value >> 32 & 0xFF);
            data[offset + 0x5] = (byte)(value >> 40 & 0xFF);
            data[offset + 0x6] = (byte)(value >> 48 & 0xFF);
            data[offset + 0x7] = (byte)(value >> 56 & 0xFF);
        }

        private static void WriteGuid(byte[] data, int offset, Guid value) {
            byte[] guidBytes = value.ToByteArray();

            for (int i = 0x0; i < 0x10; i++)
                data[offset + i] = guidBytes[i];
        }

        private static void CopyBytes(byte[] target, int offset, byte[] source, int count) {
            for (int i = 0x0; i < count; i++)
                target[offset + i] = source[i];
        }

        /// <summary>
        /// By operator precedence each step is (checksum * b + 53667) ^ (checksum + i * b), with
        /// uint arithmetic wrapping modulo 2^32 in an unchecked context. Writer and reader both
        /// apply it to the first 64 record bytes, so any change here makes existing files fail
        /// their check.
        /// </summary>
        private static int ComputeChecksum(byte[] data, int offset, int count) {
            uint checksum = 136068375;

            for (int i = 0x0; i < count; i++)
                checksum = checksum * data[offset + i] + 53667u ^ checksum + (uint)(i * data[offset + i]);

            return (int)checksum;
        }

        /// <summary>
        /// The key index is (keyOffset + i) % key.Length, so masking depends on absolute position
        /// and applying it twice restores the data. The key must be non-empty, because a zero
        /// length divides by zero.
        /// </summary>
        private static void XorWithKey(byte[] data, int offset, int count, int keyOffset, byte[] key)
        {
            for (int i = 0x0; i < count; ++i)
                data[offset + i] = (byte)(data[offset + i] ^ key[(keyOffset + i) % key.Length]);
        }

        /// <summary>
        /// random.Next(728, 954) excludes its upper bound, so the length is 728 to 953. The array
        /// starts zeroed, so += stores the low byte of each draw.
        /// </summary>
        private static byte[] CreateRandomBuffer() {
            Thread.Sleep(0x1);
            Random random = new Random(Environment.TickCount);

            int length = random.Next(0x2d8, 0x3ba);
            byte[] data = new byte[length];

            for (int i = 0x0; i < length; i++)
                data[i] += (byte)random.Next();

            return data;
        }

        /// <summary>
        /// Copies 43 bytes starting at index 45 of the public key, so the key must be at least 88
        /// bytes long.
        /// </summary>
        private static byte[] GetFallbackKey() {
            // Local variables
            byte[] publicKey = GetPublicKey();
            byte[] fallbackKey = new byte[43];

            for (int i = 0x0; i < fallbackKey.Length; ++i)
                fallbackKey[i] = publicKey[0x2d + i];

            return fallbackKey;
        }

        /// <summary>
        /// XORs byte i with the public key's byte counted back from its end; the key must be at
        /// least as long as the input.
        /// </summary>
        private static string DecodeReversed(byte[] encoded) {
            byte[] publicKey=GetPublicKey();
            byte[] resultData=new byte[encoded.Length];

            for (int i=0x0; i < resultData.Length; i++)
                resultData[i]=(byte)(encoded[i]^publicKey[publicKey.Length-1-i]);

            return Encoding.Default.GetString(resultData);
        }

        /// <summary>
        /// Like DecodeReversed, but it walks the key from the start and wraps with a modulo, so
        /// inputs of any length work.
        /// </summary>
        private static string DecodeName(byte[] encoded) {
            byte[] publicKey=GetPublicKey();
            byte[] resultData=new byte[encoded.Length];

            for (int i=0x0; i < resultData.Length; i++)
                resultData[i]=(byte)(encoded[i]^publicKey[i % publicKey.Length]);

            return Encoding.Default.GetString(resultData);
        }

        /// <summary>
        /// Builds the machine key from registry text. It first looks for a string value under
        /// either of two keys in the local-machine hive, preferring the 64-bit view. Failing that,
        /// it concatenates up to three values from a further key and returns null if that key
        /// cannot be opened. The text is then hashed into bytes, and every name here is decoded
        /// with DecodeReversed, so all of them depend on the public key.
        /// </summary>
        private static byte[] GetMachineKey() {
            byte[] firstKeyPath = new byte[] { 0xef, 0xaf, 0x91, 0x3a, 0xf2, 0x8a, 0xac, 0x0d, 0x31, 0x46, 0x7b, 0xac, 0x87, 0xb8, 0x63, 0x3f, 0xa9, 0xf7, 0xc0, 0xd0, 0xc5, 0xec, 0x0a, 0x66, 0x29, 0xff, 0x1e, 0xb4, 0xfc, 0x91, 0xfc, 0xb4, 0xda, 0x1f, 0x74, 0xab, 0xc7, 0x1c, 0xfb, 0xd7, 0xae };
            byte[]
                secondKeyPath =
                    new byte[]
                    {
                        0xef, 0xaf, 0x91, 0x3a, 0xf2, 0x8a, 0xac, 0x0d, 0x31, 0x46, 0x7b, 0xac, 0x87, 0xb8, 0x63, 0x3f,0xa9, 0xf7, 0xc0, 0xd0, 0xc5, 0xec, 0x0a , 0x66, 0x29, 0xff, 0x62, 0xb9, 0xdd, 0xbf, 0xcd, 0xa4,0xc6, 0x19, 0x47, 0xa0, 0xc1, 0x39, 0xf7, 0xca, 0xb3, 0x03, 0x7d, 0xbb
                    };
            byte[] wowKeyPath =
                   new byte[]
                   {
                       0xef, 0xaf, 0x91, 0x3a, 0xf2, 0x8a, 0xac, 0x0d, 0x31, 0x5c, 0x7d, 0xb8, 0xc3, 0xe3, 0x23, 0x62,0x81, 0xec, 0xf8, 0xe2, 0xf0, 0xcf, 0x07, 0x6a, 0x2c, 0xe3, 0x31, 0x98, 0xef, 0x97, 0xd2, 0x86,0xdd, 0x05, 0x46, 0xa1, 0xc2, 0x1c, 0xb2, 0xf6, 0x94, 0x36, 0x51, 0xa0, 0xe1, 0x7a, 0xd3, 0x0a,0x74, 0x68, 0xf4, 0xb2, 0x74, 0x05, 0x02, 0xf7
                   };
            byte[] primaryValueName =
                   new byte[]
                       {0xec, 0x92, 0xb8, 0x0a, 0xd0, 0xa8, 0x8a, 0x01, 0x09};
            byte[] firstValueName = new byte[] { 0xff, 0x95, 0xa5, 0x1c, 0xc0, 0xa5, 0x8a, 0x0a, 0x18, 0x62, 0x7e, 0xab, 0xbb, 0xa2, 0x7d, 0x32, 0xaa, 0xf1 };
            byte[] secondValueName = new byte[] { 0xf5, 0x8e, 0xa4, 0x1a, 0xc4, 0xa7, 0x92, 0x0c, 0x0c, 0x7f, 0x77 };
            byte[] thirdValueName = new byte[] { 0xee, 0x85, 0xb0, 0x07, 0xd6, 0xbf, 0x9b, 0x3a, 0x08, 0x6f, 0x5d, 0xb8, 0x9b, 0xb2, 0x62 };
            List<byte[]> keyPaths = new List<byte[]>();

            RegistryKey key1;
            try
            {
                // If the 64-bit view cannot be opened, the 32-bit view is used; an exception from
                // that second call is not caught.
                key1 =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                            RegistryView.Registry64);
            }
            catch
            {
                key1 = null;
            }

            RegistryKey baseKey=key1 != null
                                                  ? key1
                                                  : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            keyPaths.Add(firstKeyPath);
            keyPaths.Add(secondKeyPath);

            RegistryKey subKey = null;
            string machineText = null;

            for (int i=0x0; i<keyPaths.Count; i++) {
                subKey = baseKey.OpenSubKey(DecodeReversed(keyPaths[i]), false);

                if (subKey != null) {
                    try {
                        machineText=subKey.GetValue(DecodeReversed(primaryValueName)) as string;
                    } finally {
                        subKey.Close();
                        subKey=null;
                    }

                    // The first key that yields a string value ends the search; a value of any
                    // other type counts as missing.
                    if (machineText != null)
                        break;
                }
            }

            if (machineText==null) {
                // In a 64-bit process a third key path is tried first, then the second path again,
                // this time through the default registry view.
                if (IntPtr.Size==0x8)
                    subKey=Registry.LocalMachine.OpenSubKey(DecodeReversed(wowKeyPath), false);

                if (subKey==null)
                    subKey=Registry.LocalMachine.OpenSubKey(DecodeReversed(secondKeyPath), false);

                if (subKey == null)
                    return null;

                try {
                    byte[][] valueNames=new byte[][] { firstValueName, secondValueName, thirdValueName };
                    // Starts empty and skips missing values, so the text stays empty if none of
                    // the three exist.
                    machineText="";

                    for (int i=0x0; i < valueNames.Length; i++) {
                        object value=subKey.GetValue(DecodeReversed(valueNames[i]));
                        if (value != null)
                            machineText += value.ToString();
                    }
                } finally {
                    subKey.Close();
                    subKey=null;
                }
            }

            if (System.Text.Encoding.Default.GetBytes(machineText) == null)
                return null;

            // Room for up to four output bytes per character.
            byte[] buffer=new byte[machineText.Length * 4];
            int state=13698171;
            int count=0;
            int previousChar=0xff;

            // Each character updates state as (state * c + i) ^ 1522588. A character above the
            // previous one emits ((c - prev) & 7) + 1 bytes; any other character emits one.
            // previousChar starts at 0xFF, so a first character up to 0xFF emits one byte. For
            // "AB", 'A' emits one byte and 'B' (difference 1) emits two, three in all.
            for (int i=0x0; i < machineText.Length && count < buffer.Length; i++) {
                int currentChar=machineText[i];
                state=state * currentChar + i ^ 1522588;

                if (currentChar > previousChar) {
                    for (int j=0x0; j <= ((currentChar - previousChar) & 0x7); j++) {
                        uint mixed= (uint)((currentChar - previousChar) * (state + count));
                        buffer[count++]=(byte)(mixed & 0xFF);
                        state=state + count ^ 7085;
                    }
                } else {
                    buffer[count++]=(byte)(state & 0xff);
                    state=state * (previousChar + currentChar) * 0x3FD ^ state;
                }

                previousChar=currentChar;
            }

            // Trims the buffer to the bytes actually produced; empty text gives an empty array.
            byte[] result=new byte[count];
            for (int i=0x0; i < count; i++)
                result[i]=buffer[i];

            return result;
        }

        /// <summary>
        /// Reads Type's Assembly property for LicenseGuard, then calls GetName and GetPublicKey
        /// through reflection. Every XOR key and decoded name in this class derives from this
        /// result.
        /// </summary>
        private static byte[] GetPublicKey() {
            object assembly=typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(LicenseGuard), null);
            object assemblyName=assembly.GetType().GetMethod(GetNameMethodName, Type.EmptyTypes).Invoke(assembly, null);
            return assemblyName.GetType().GetMethod(GetPublicKeyMethodName, Type.EmptyTypes).Invoke(assemblyName, null) as byte[];
        }

        /// <summary>
        /// Scans every type in source's assembly for a non-public static method that returns Guid
        /// and takes (sbyte, ushort, uint), invokes the first one found with (12, 124, 325), and
        /// stops. StartChecks has that shape and ignores its arguments. If nothing matches, it
        /// returns without doing anything; source must not be null.
        /// </summary>
        internal static void InvokeGuidStaticMethod(object source)
        {
            const BindingFlags myFlags = BindingFlags.NonPublic | BindingFlags.Static;

            foreach (Type type in source.GetType().Assembly.GetTypes())
            {
                foreach (MethodInfo method in type.FindMembers(MemberTypes.Method, myFlags, null,null))
                {
                    if (method.ReturnParameter.ParameterType == typeof(Guid))
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters != null && parameters.Length == 3 && parameters[0].ParameterType == typeof(sbyte) && parameters[1].ParameterType == typeof(ushort) && parameters[2].ParameterType == typeof(uint))
                        {
                            method.Invoke(null, new object[] { (sbyte)12, (ushort)124, 325u });
                            return;
                        }
                    }
                }
            }
        }

        #endregion

        #region DynamicCalls
        /// <summary>
        /// Like every helper in this region, it looks up a core-library type by decoded name on
        /// each call, with no caching. It rethrows the inner exception of a
        /// TargetInvocationException, so callers see the original exception type, which the filters
        /// in UpdateTrialState depend on; the rethrow starts a new stack trace.
        /// </summary>
        private static int TicksToDays(long ticks) {
            try {
                // The assembly that defines int is the core library, so GetType resolves names
                // there.
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type intervalType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { IntervalTypeName }) as Type;
                object interval = intervalType.GetConstructor(new Type[] { typeof(long) }).Invoke(new object[] { ticks });
                return (int)intervalType.GetProperty(DaysPropertyName).GetValue(interval, null);
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Returns the static field named by MinValueFieldName, which UpdateTrialState uses as the
        /// starting value for all three stored dates.
        /// </summary>
        private static object GetMinDate() {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type dateType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { DateTypeName }) as Type;
                return dateType.GetField(MinValueFieldName).GetValue(null);
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static object GetNow() {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type dateType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { DateTypeName }) as Type;
                return dateType.GetProperty(NowPropertyName).GetValue(null, null);
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Builds a value from stored ticks through the single-long constructor; used for the three
        /// dates in the first record.
        /// </summary>
        private static object CreateDate(long ticks) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type dateType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { DateTypeName }) as Type;
                return dateType.GetConstructor(new Type[] { typeof(long) }).Invoke(new object[] { ticks });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static object CreateDateFromParts(int year, int month, int day, int hour, int minute, int second, int millisecond) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type dateType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { DateTypeName }) as Type;
                return dateType.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) }).Invoke(new object[] { year, month, day, hour, minute, second, millisecond });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Rebuilds the value from its year, month, day, hour and minute with zero seconds and
        /// milliseconds, so 10:42:37.5 becomes 10:42:00.
        /// </summary>
        private static object TruncateToMinute(object date) {
            try {
                Type dateType = date.GetType();
                return CreateDateFromParts((int)dateType.GetProperty(YearPropertyName).GetValue(date, null), (int)dateType.GetProperty(MonthPropertyName).GetValue(date, null), (int)dateType.GetProperty(DayPropertyName).GetValue(date, null), (int)dateType.GetProperty(HourPropertyName).GetValue(date, null), (int)dateType.GetProperty(MinutePropertyName).GetValue(date, null), 0, 0);
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static long GetTicks(object date) {
            try { return (long)date.GetType().GetProperty(TicksPropertyName).GetValue(date, null); } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Invokes the static method named by CompareMethodName on the first argument's type;
        /// callers only test the sign of the result.
        /// </summary>
        private static int CompareDates(object first, object second) {
            try { return (int)first.GetType().GetMethod(CompareMethodName).Invoke(null, new object[] { first, second }); } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Takes the first public constructor that reflection reports with four parameters and a
        /// string first, passing the path and the integers 3, 1 and 7; returns null if no
        /// constructor matches.
        /// </summary>
        private static object OpenForRead(string path) {
            object stream = null;
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type streamType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { StreamTypeName }) as Type;
                foreach (ConstructorInfo constructor in streamType.GetConstructors()) {
                    ParameterInfo[] parameters = constructor.GetParameters();
                    if (parameters.Length == 4 && parameters[0].ParameterType == typeof(string)) {
                        stream = constructor.Invoke(new object[] { path, 0x3, 0x1, 0x7 });
                        break;
                    }
                }
            } catch (TargetInvocationException e) { throw e.InnerException; }
            return stream;
        }

        /// <summary>
        /// Takes the first public constructor that reflection reports with three parameters and a
        /// string first, passing the path with 2 and 2; returns null if no constructor matches.
        /// </summary>
        private static object OpenForWrite(string path) {
            object stream = null;
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type streamType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { StreamTypeName }) as Type;
                foreach (ConstructorInfo constructor in streamType.GetConstructors()) {
                    ParameterInfo[] parameters = constructor.GetParameters();
                    if (parameters.Length == 3 && parameters[0].ParameterType == typeof(string)) {
                        stream = constructor.Invoke(new object[] { path, 0x2, 0x2 });
                        break;
                    }
                }
            } catch (TargetInvocationException e) { throw e.InnerException; }
            return stream;
        }

        private static void WriteStream(object stream, byte[] buffer, int offset, int count) {
            try { stream.GetType().GetMethod(WriteMethodName, new Type[] { typeof(byte[]), typeof(int), typeof(int) }).Invoke(stream, new object[] { buffer, offset, count }); } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static void ReadStream(object stream, byte[] buffer, int offset, int count) {
            try { stream.GetType().GetMethod(ReadMethodName, new Type[] { typeof(byte[]), typeof(int), typeof(int) }).Invoke(stream, new object[] { buffer, offset, count }); } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Every call in this class passes origin 0 with offsets counted from the start of the
        /// data.
        /// </summary>
        private static void SeekStream(object stream, long offset, int origin) {
            try { stream.GetType().GetMethod(SeekMethodName).Invoke(stream, new object[] { offset, origin }); } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// A null stream is ignored. This helper and GetStreamLength do not unwrap
        /// TargetInvocationException, so failures there reach callers still wrapped.
        /// </summary>
        private static void CloseStream(object stream) {
            if (stream != null) {
                stream.GetType().GetMethod(CloseMethodName, Type.EmptyTypes).Invoke(stream, null);
            }
        }

        private static long GetStreamLength(object stream) {
            return (long)stream.GetType().GetProperty(LengthPropertyName).GetValue(stream, null);
        }

        private static bool FileExists(string path) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type fileType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { FileTypeName }) as Type;
                return (bool)fileType.GetMethod(ExistsMethodName).Invoke(null, new object[] { path });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Reads the attributes as an int, clears bit 0x1 and writes them back; UpdateTrialState
        /// calls it before each write attempt.
        /// </summary>
        private static void ClearReadOnly(string path) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type fileType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { FileTypeName }) as Type;
                int attributes = (int)fileType.GetMethod(GetAttributesMethodName).Invoke(null, new object[] { path });
                attributes &= ~0x1;
                fileType.GetMethod(SetAttributesMethodName).Invoke(null, new object[] { path, attributes });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }
        
        private static object GetLastWriteTime(string path) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type fileType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { FileTypeName }) as Type;
                return fileType.GetMethod(GetLastWriteTimeMethodName).Invoke(null, new object[] { path });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }
        
        private static object GetLastAccessTime(string path) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type fileType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { FileTypeName }) as Type;
                return fileType.GetMethod(GetLastAccessTimeMethodName).Invoke(null, new object[] { path });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static object GetCreationTime(string path) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type fileType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { FileTypeName }) as Type;
                return fileType.GetMethod(GetCreationTimeMethodName).Invoke(null, new object[] { path });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static string CombinePath(string first, string second) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type pathType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { PathTypeName }) as Type;
                return (string)pathType.GetMethod(CombineMethodName, new Type[] { typeof(string), typeof(string) }).Invoke(null, new object[] { first, second });
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Returns the FullName of the parent object, or an empty string when there is no parent.
        /// </summary>
        private static string GetParentPath(string path) {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                Type directoryType = coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { DirectoryTypeName }) as Type;
                object parent = directoryType.GetMethod(GetParentMethodName).Invoke(null, new object[] { path });
                if (parent == null)
                    return string.Empty;
                return (string)parent.GetType().GetProperty(FullNamePropertyName).GetValue(parent, null);
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Resolved by name so UpdateTrialState can compare exact exception types; a name that does
        /// not resolve yields null, which matches no exception.
        /// </summary>
        private static Type GetIoExceptionType() {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                return coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { IoExceptionTypeName }) as Type;
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }
        
        private static Type GetSecurityExceptionType() {
            try {
                object coreAssembly = typeof(Type).GetProperty(AssemblyPropertyName).GetValue(typeof(int), null);
                return coreAssembly.GetType().GetMethod(GetTypeMethodName, new Type[] { typeof(string) }).Invoke(coreAssembly, new object[] { SecurityExceptionTypeName }) as Type;
            } catch (TargetInvocationException e) { throw e.InnerException; }
        }
        #endregion

        #region Checks
        /// <summary>
        /// Starts RunChecks on a background thread and returns Guid.Empty at once.
        /// InvokeGuidStaticMethod finds this method by its signature, so changing its return or
        /// parameter types breaks that lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Guid StartChecks(sbyte first, ushort second, uint third)
        {
            new Thread(RunChecks) { IsBackground = true }.Start();
            return Guid.Empty;
        }

        /// <summary>
        /// Waits until the shared state holds a trial path, then starts a check thread every five
        /// minutes for the life of the process. As a background thread, it does not keep the
        /// process alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunChecks()
        {
            TrialWorker worker = new TrialWorker();

            // Without the shared array there is nowhere to publish results, so no checks start.
            stateField = FindStateField();
            if (stateField == null)
                return;

            worker.productId = Guid.Empty;
            worker.versionId = Guid.Empty;
            worker.trialFilePath = null;

            // Restore state
            while (true)
            {
                // Polls every 10 ms until slot 3 is set. Slots 1 and 2 must then hold boxed Guids
                // and slot 3 a string, or the casts throw.
                var state = stateField.GetValue(null) as object[];
                if (state[3] != null)
                {
                    worker.productId = (Guid)state[1];
                    worker.versionId = (Guid)state[2];
                    worker.trialFilePath = (string)state[3];
                    break;
                }
                Thread.Sleep(0xa);
            }

            // Check file status
            while (true)
            {
                // The delegate is created once and cached in CheckThreadStart. These threads are
                // not marked background, so a running check keeps the process open until it
                // returns.
                Thread checkThread = new Thread(worker.CheckThreadStart ?? (worker.CheckThreadStart = worker.RunLicenseLoop));
                checkThread.Start();

                // 300,000 ms between starts. A check that takes longer overlaps the next one, and
                // only the named mutex in CheckLicenseWithMutex serializes them.
                Thread.Sleep(5 * 60 * 1000);
            }
        }

        /// <summary>
        /// Returns the object[] field of the first type, in GetTypes order, that has both a
        /// non-public static uint field equal to 1235 + 4058173169 = 4058174404 and a non-public
        /// static object[] field of length 4. If a type has several such arrays, the last one seen
        /// wins; null is returned when no type has both fields.
        /// </summary>
        private static FieldInfo FindStateField()
        {
            const int baseValue = 1235;
            const uint offsetValue = 4058173169;
            uint markerValue = (uint)baseValue + offsetValue;

            var asm = typeof(LicenseGuard).Assembly;
            foreach (var type in asm.GetTypes())
            {
                FieldInfo markerField = null;
                FieldInfo foundStateField = null;

                foreach (FieldInfo field in type.FindMembers(MemberTypes.Field, BindingFlags.Static | BindingFlags.NonPublic, null, null))
                {
                    // GetValue reads each static field's current value, so the array must already
                    // exist with four slots when this runs.
                    if (field.FieldType == typeof(uint) && (uint)field.GetValue(null) == markerValue)
                        markerField = field;

                    if (field.FieldType == typeof(object[]))
                    {
                        var state = field.GetValue(null) as object[];
                        if (state != null && state.Length == 4)
                            foundStateField = field;
                    }
                }

                if (foundStateField != null && markerField != null)
                    return foundStateField;
            }

            return null;
        }

        /// <summary>
        /// Produces the value stored in resultHash by passing a 4-byte buffer built from result to
        /// ComputeHash.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int HashResult(int result)
        {
            byte[] resultBytes = new byte[4];

            resultBytes[0] = (byte)result;
            resultBytes[0] = (byte)(result >> 8);
            resultBytes[0] = (byte)((result >> 16) & 0xff);
            resultBytes[0] = (byte)((result >> 24) & 0xff);

            return ComputeHash(resultBytes, 0, 4);
        }

        /// <summary>
        /// Mixes the buffer four bytes at a time as int words read through a pointer in machine
        /// byte order: hash = (hash * 33 + (hash &gt;&gt; 27)) ^ word, starting from 352654597. A
        /// 1-3 byte tail is folded in the same way, and the result is multiplied by 1566083941.
        /// HashResult passes exactly four bytes, so only the word loop runs; the project must allow
        /// unsafe code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static unsafe int ComputeHash(byte[] e, int off, int len) {
            // fixed pins the array so the pointer stays valid even if the garbage collector runs.
            fixed (byte* data = e) {
                const int seedSalt = 352654597;
                int hash = seedSalt;
                int* bits = (int*)(data + off);
                int wordCount = len >> 2;

                for (int i = 0; i < wordCount; ++i)
                {
                    hash = ((hash << 5) + hash + (hash >> 27)) ^ *bits;
                    ++bits;
                }

                int remainder = len & 3;
                if (remainder != 0)
                {
                    int tail = 0;
                    byte* ptr = (byte*)bits;

                    switch (remainder)
                    {
                        case 3:
                            tail = *ptr | ptr[1] << 8 | ptr[1] << 16;
                            break;

                        case 2:
                            tail = *ptr | ptr[1] << 8;
                            break;

                        case 1:
                            tail = *ptr | ptr[1] << 8;
                            break;
                    }

                    hash = ((hash << 5) + hash + (hash >> 27)) ^ tail;
                }

                return hash * 1566083941;
            }
        }

         /// <summary>
         /// Common logic for registering trial extend
         /// </summary>
         /// <param name="productId">Product Id</param>
         /// <param name="versionId">Version Id</param>
         /// <param name="trialFilePath">Trial file path</param>
         /// <returns>Bits 0-8 - extra days granted, bits 16-24 - trial length in days (up to 511 limit)</returns>
        internal static int CheckLicenseWithMutex(Guid productId, Guid versionId, string trialFilePath) {
            // The mutex name is the product GUID followed by a fixed suffix, so every thread and
            // process checking the same product shares one lock around UpdateTrialState and its
            // file.
            string number = productId.ToString() + 
                "VHJpYWxEYXlzTGVmdA==";

            int retVal = 0;

            bool mulTh = true;

            while (mulTh)
            {
                using (Mutex mut = new Mutex(false, number))
                {
                    try
                    {
                        // Cleared before waiting so that only an abandoned mutex repeats the loop;
                        // any other exception leaves the loop after the finally.
                        mulTh = false;
                        mut.WaitOne();

                        retVal = UpdateTrialState(productId, versionId, trialFilePath);
                    }
                    catch (AbandonedMutexException e)
                    {
                        // An AbandonedMutexException still grants ownership, so the finally
                        // releases the mutex. The loop then logs through Tracer.WriteException,
                        // waits on a fresh handle and runs UpdateTrialState again.
                        mulTh = true;
                        Tracer.WriteException(e);
                    }
                    finally 
                    {
                        // Also runs when UpdateTrialState throws, so a failed check does not leave
                        // the lock held.
                        mut.ReleaseMutex();
                    }
                }
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Holds the identifiers and path copied from the shared state, so each five-minute thread
        /// runs the same check.
        /// </summary>
        private sealed class TrialWorker
        {
            public Guid productId;
            public Guid versionId;
            public string trialFilePath;
            /// <summary>
            /// Cached delegate to RunLicenseLoop, assigned on first use in RunChecks.
            /// </summary>
            public ThreadStart CheckThreadStart;

            /// <summary>
            /// Runs one check and publishes it: the packed result goes into slot 0 of the shared
            /// array and its hash into resultHash. The array is changed in place, and SetValue
            /// stores the same reference back.
            /// </summary>
            internal void RunLicenseLoop()
            {
                object[] state = stateField.GetValue(null) as object[];

                // Check file status
                int result = CheckLicenseWithMutex(productId, versionId, trialFilePath);

                resultHash = HashResult(result);

                state[0] = result;
                stateField.SetValue(null, state);
            }
        }
    }
}
