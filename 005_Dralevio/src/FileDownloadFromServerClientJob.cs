/*
 * Fetches one server-side file into a local path given by job arguments. Parse checks the
 * arguments and resolves the target path. RunMethod then creates the parent directory and skips
 * the download when an existing file already has the expected CRC-32. Otherwise it sends the
 * download command, moves the received file into place, resets its attributes and access rules,
 * and applies any requested write time and attributes. If a later step fails, the file is deleted;
 * during the download step a file that existed before is deleted only when the job was allowed to
 * replace it.
 */
using Longinus.Client.Net.WebSockets;
using Dralevio.Common;
using Dralevio.Longinus.Common;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using System.Security.AccessControl;
using System.Security.Principal;

/// <summary>
/// Downloads a file from the server
/// </summary>
sealed class FileDownloadFromServerClientJob : k_ClientJobBase
{
    public const string JobName = "FileDownloadFromServer";
    /// <summary>
    /// Used only to expand the combined target path into the final file name.
    /// </summary>
    private IEnvironmentDescription environmentDescription;

    public FileDownloadFromServerClientJob(IEnvironmentDescription environmentDescription) 
        : base(JobName)
    {
        if (environmentDescription == null)
        {
            throw new ArgumentNullException(nameof(environmentDescription));
        }

        this.environmentDescription = environmentDescription;
    }

    protected override async Task<bool> RunMethod(ISuspendNextJob handler)
    {
        Parse(out var targetFileName, out var downloadFileId, out var downloadFileChecksumOpt, out var overwriteOk, out var overwriteOkIfSameChecksum, out var fileAttributesOpt, out var fileLastWriteTimeUtcOpt);

        var parentDirectory = Path.GetDirectoryName(targetFileName);
        // On Windows the missing directory gets full-control rules for the current user and
        // administrators. On other platforms it is created with default permissions.
        if (!Directory.Exists(parentDirectory))
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                FileHelper.CreateDirectoryWithFullControlForCurrentUserAndAdministrators(parentDirectory, WindowsIdentity.GetCurrent().User);
            }
            else
            {
                Directory.CreateDirectory(parentDirectory);
            }
        }

        // A missing checksum stays null and never equals the computed CRC. The skip therefore
        // needs both the flag and a DownloadChecksum argument. On a match the job completes
        // without contacting the server.
        if(overwriteOkIfSameChecksum &&
           File.Exists(targetFileName) &&
           downloadFileChecksumOpt == Crc32(targetFileName))
        {
            this.State = e_JobExecutionState.Completed;

            return true;
        }

        // A file at the target is the job's once the download makes it or replaces it (only with overwriteOk).
        bool ownsTarget = !File.Exists(targetFileName);
        // The ownership flag is taken before sending. If no file existed, anything found at the
        // target after a failure was made by this job.
        using var initialV1Command = Connection.CommandFactory.FileDownloadClientCommandV1(downloadFileId, 0, JobIdx, out var initialV1Response);
        {       
            try
            {       
                await Connection.SendCommandAsync(initialV1Command, SenderAddress);

                // Only after the send succeeds does overwriteOk extend ownership to a file that
                // existed before. A failed send therefore never deletes that file.
                ownsTarget |= overwriteOk;
                await FileHelper.MoveOrCopyFileAsync(initialV1Response.DownloadedFileName, targetFileName, true, overwriteOk, true);

                // Attributes are reset to Normal here. Any requested attributes are applied only
                // further down, after the write time.
                File.SetAttributes(targetFileName, FileAttributes.Normal);

                var fileAccessControl = new FileSecurity();
                
                // With isProtected set to false the file inherits access rules from its parent
                // directory. The second argument matters only when protection is on.
                fileAccessControl.SetAccessRuleProtection(false, true);

                // These rules are applied only on Windows. Elsewhere the file keeps whatever
                // permissions the move or copy left it.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    new FileInfo(targetFileName).SetAccessControl(fileAccessControl);
            }
            catch (Exception ex)
            {
                if (ownsTarget && File.Exists(targetFileName))
                {
                    File.Delete(targetFileName);
                }

                // Any failure is rethrown as a RuntimeError job exception, with the original
                // exception kept as the inner exception.
                throw new k_ClientJobException(this, ex.Message, e_JobResult.RuntimeError, ex);
            }
        }

        try
        {
            if (fileLastWriteTimeUtcOpt.HasValue)
            {
                File.SetLastWriteTimeUtc(targetFileName, fileLastWriteTimeUtcOpt.Value);
            }

            if (fileAttributesOpt.HasValue)
            {
                // The integer is cast directly to FileAttributes, so 1 gives ReadOnly.
                File.SetAttributes(targetFileName, (FileAttributes)fileAttributesOpt.Value);
            }
        }
        catch (Exception ex)
        {
            // Unlike the download step, this cleanup deletes the target without checking
            // ownership.
            if (File.Exists(targetFileName))
            {
                File.Delete(targetFileName);
            }

            throw new k_ClientJobException(this, $"Unable to set file attributes: {ex.Message}", e_JobResult.RuntimeError, ex);
        }

        this.State = e_JobExecutionState.Completed;

        return true;
    }

    /// <summary>The CRC-32 of the file, the checksum the server gives as DownloadChecksum.</summary>
    private static uint Crc32(string fileName)
    {
        // Hashes the whole file as a stream. The result is compared with DownloadChecksum, which
        // is given in hex, so "1A2B3C4D" parses to 0x1A2B3C4D.
        var crc = new System.IO.Hashing.Crc32();
        using var stream = File.OpenRead(fileName);
        crc.Append(stream);
        return crc.GetCurrentHashAsUInt32();
    }

    private void Parse(out string targetFileName, out long downloadFileId, out uint? downloadFileChecksum, out bool overwriteOk, out bool overwriteOkIfSameChecksum, out int? fileAttributesOpt, out DateTime? fileLastWriteTimeUtcOpt)
    {
        // Every output gets a default first. Absent optional arguments leave it null or false, and
        // a missing identifier leaves 0.
        targetFileName             = string.Empty;
        downloadFileId             = 0;
        downloadFileChecksum       = null;
        overwriteOk                = false;
        overwriteOkIfSameChecksum  = false;
        fileAttributesOpt          = null;
        fileLastWriteTimeUtcOpt    = null;


        if (Arguments.TryGetValue("DownloadFileIdentifier", out var tempString))
        {
            try
            {
                // Identifiers are plain hex with no 0x prefix, so "FF" parses to 255.
                downloadFileId = long.Parse(tempString, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException)
            {
                throw new k_ClientJobException(this, $"Invalid download file identifier", e_JobResult.InvalidValue);
            }
        }

        if (Arguments.TryGetValue("DownloadChecksum", out tempString))
        {
            try
            {
                downloadFileChecksum = uint.Parse(tempString, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException)
            {
                throw new k_ClientJobException(this, $"Invalid download file checksum", e_JobResult.InvalidValue);
            }
        }

        if (Arguments.TryGetValue("OverwriteOk", out var tempString2))
        {
            try
            {
                // XmlConvert accepts true, false, 1 and 0. Any other text raises FormatException.
                overwriteOk = System.Xml.XmlConvert.ToBoolean(tempString2);
            }
            catch (FormatException)
            {
                throw new k_ClientJobException(this, $"No Boolean Value", e_JobResult.InvalidValue);
            }
        }

        if (Arguments.TryGetValue("OverwriteOkIfSameChecksum", out tempString2))
        {
            try
            {
                overwriteOkIfSameChecksum = System.Xml.XmlConvert.ToBoolean(tempString2);
            }
            catch (FormatException)
            {
                throw new k_ClientJobException(this, $"No Boolean Value", e_JobResult.InvalidValue);
            }
        }


        if (Arguments.TryGetValue("FileAttributes", out tempString2))
        {
            try
            {
                fileAttributesOpt = System.Xml.XmlConvert.ToInt32(tempString2); 
            }
            catch (FormatException)
            {
                throw new k_ClientJobException(this, $"No Int32 Value", e_JobResult.InvalidValue);
            }
        }

        if (Arguments.TryGetValue("FileLastWriteTimeUtc", out tempString2))
        {
            try
            {
                // Expects the round-trip "o" format, as shown in the sample in the error message.
                fileLastWriteTimeUtcOpt = DateTime.ParseExact(tempString2, "o", DateTimeFormatInfo.InvariantInfo); 
            }
            catch (FormatException)
            {
                throw new k_ClientJobException(this, $"No valid DateTime UTC Value. Expected o format: 2017-06-12T05:30:45.7680000Z", e_JobResult.InvalidValue);
            }
        }

        // A missing basis becomes an empty string, so the target path is used on its own.
        Arguments.TryGetValue("RelativeReferenceBasis", out var relativeReferenceBasis);

        Arguments.TryGetValue("TargetPath", out var targetPath);
        if(string.IsNullOrEmpty(targetPath))
        {
            throw new k_ClientJobException(this, $"No valid target path", e_JobResult.InvalidValue);
        }

        // Path.Combine drops the basis when the target path is rooted: basis C:\Data with target
        // D:\x.bin gives D:\x.bin. Expansion runs after the paths are combined.
        targetFileName = environmentDescription.ExpandPath(Path.Combine(relativeReferenceBasis ?? string.Empty, targetPath));

        // After expansion the path must be absolute. A relative result is rejected with
        // InvalidPath.
        if (PathHelper.IsRelativePath(targetFileName))
        {
            throw new k_ClientJobException(this, "TargetPath contains invalid filesystem charactes or has .. in it.", e_JobResult.InvalidPath);
        }

        if (PathHelper.ContainsInvalidFileNameChars(targetFileName))
        {
            throw new k_ClientJobException(this, "TargetPath contains invalid file name characters.", e_JobResult.InvalidValue);
        }

        // With either overwrite flag set, an existing file passes this check and is handled later,
        // by the checksum skip or by the move.
        if (!overwriteOk && !overwriteOkIfSameChecksum && File.Exists(targetFileName))
        {
            // report error if file exists and override permission bit is not set
            throw new k_ClientJobException(this, $"File creation failed because file {targetFileName} exists and OverridePermission flag is not set", e_JobResult.AccessFailure);
        }
    }
}
