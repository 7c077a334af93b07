/*
 * Reads a mounts table, /proc/mounts by default, once at construction. It keeps the raw lines for
 * ToString and a parsed ProcMountLine for each line with at least four fields. All yields every
 * parsed entry. WriteableSDCards and WriteableUsbDrives filter the same list: each first drops
 * entries matched by ShouldIgnore, then keeps writable mounts under /mnt/media_rw, splitting them
 * by file system type and by whether the mount point names sdcard. Each also skips an entry whose
 * /storage/ alias is a tmpfs or fuse mount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PtxUtils
{
    /// <summary>
    /// One parsed mount entry: the first four fields of a line, with the options field split on
    /// commas.
    /// </summary>
    public class ProcMountLine
    {
        public string Device;
        public string MountPoint;
        public string FileSystemType;
        public List<string> Options;
    }

    public class ProcMountsParser
    {
        /// <summary>
        /// Holds every raw line, including those too short to parse, so ToString can reproduce the
        /// file.
        /// </summary>
        private string[] _lines;
        private List<ProcMountLine> Lines = new List<ProcMountLine>();

        public ProcMountsParser(string procsMountsFileFullPath = "/proc/mounts")
        {
            // File.ReadAllLines throws if the file is missing or unreadable, so construction fails
            // rather than giving an empty list.
            _lines = File.ReadAllLines(procsMountsFileFullPath);
            foreach (var line in _lines)
            {
                // Split() breaks on each whitespace character; a blank line yields a single empty
                // field and the length check skips it.
                var lineParts = line.Split();
                if (lineParts.Length < 4)
                    continue;
                Lines.Add(new ProcMountLine
                {
                    Device = lineParts[0],
                    MountPoint = lineParts[1],
                    FileSystemType = lineParts[2],
                    Options = lineParts[3].Split(new[] {','}).ToList(),
                });
            }
        }

        /// <summary>
        /// Yields the parsed entries lazily, in file order.
        /// </summary>
        public IEnumerable<ProcMountLine> All
        {
            get { foreach (var line in Lines) yield return line; }
        }

        public IEnumerable<ProcMountLine> WriteableSDCards
        {
            get
            {
                foreach (var line in Lines)
                {
                    // ShouldIgnore drops tmpfs, fuse and sdcardfs mounts and mapper, obb, asec,
                    // secure and vold paths before any SD card test.
                    if (ShouldIgnore(line))
                        continue;

                    // IMPORTANT NOTE: There can be multiple SDCards / USB Sticks and hopefully they all have names/mount points containing 'sdcard'!
                    var maybeSDCard = line.MountPoint.Contains("/mnt/media_rw/") &&
                                      (line.FileSystemType == "sdfat" ||
                                       (line.FileSystemType == "vfat" && line.MountPoint.ToLowerInvariant().Contains("sdcard"))) &&
                                      !line.Options.Any(o => o == "ro");
                    // A candidate is a mount under /mnt/media_rw/ that is either sdfat, or vfat
                    // with sdcard in its lower-cased mount point; any ro option rejects it.
                    if (!maybeSDCard)
                        continue;

                    // NOTE 2: Sometime the same disk appears multiple times with different aliases, so weed out these dupes.
                    var maybeSDCardVolume = Lines.FirstOrDefault(x => x.MountPoint == "/storage/" + line.MountPoint.Substring("/mnt/media_rw/".Length));
                    // The alias is the same name under /storage/, e.g. /mnt/media_rw/card1 is
                    // looked up as /storage/card1. If that alias is tmpfs or fuse the entry is
                    // dropped; an entry with no alias is kept.
                    if (maybeSDCardVolume != null && ShouldIgnoreStorage(maybeSDCardVolume))
                        continue;

                    yield return line;
                }
            }
        }

        /// <summary>
        /// It's probably acceptable to ignore these volumes for the purposes of actually getting a list of writable SD Cards we're concerned about.
        /// </summary>
        private static bool ShouldIgnoreStorage(ProcMountLine line)
        {
            // Unlike ShouldIgnore, this checks only the file system type.
            if (line.FileSystemType == "tmpfs")
                return true;
            if (line.FileSystemType == "fuse")
                return true;

            return false;
        }

        public IEnumerable<ProcMountLine> WriteableUsbDrives
        {
            get
            {
                foreach (var line in Lines)
                {
                    if (ShouldIgnore(line))
                        continue;

                    var maybeUsbDisWhichAre_sdcardOnARootedMarshmallowTablet = line.MountPoint.Contains("/mnt/media_rw") &&
                                                                               (line.FileSystemType == "vfat") &&
                                                                               !line.MountPoint.ToLowerInvariant().Contains("sdcard") &&
                                                                               !line.Options.Any(o => o == "ro");
                    // A USB candidate is a writable vfat mount under /mnt/media_rw whose mount
                    // point does not mention sdcard in any case, so it never overlaps the vfat
                    // mounts WriteableSDCards accepts; sdfat mounts are not taken here.
                    if (!maybeUsbDisWhichAre_sdcardOnARootedMarshmallowTablet)
                        continue;

                    // NOTE 2: Sometime the same disk appears multiple times with different aliases, so weed out these dupes.
                    var maybeSoftLinkToOtherVolume = Lines.FirstOrDefault(x => x.MountPoint == "/storage/" + line.MountPoint.Substring("/mnt/media_rw/".Length));
                    // This is the same /storage/ alias check used for SD cards.
                    if (maybeSoftLinkToOtherVolume != null && ShouldIgnoreStorage(maybeSoftLinkToOtherVolume))
                        continue;

                    yield return line;
                }
            }
        }

        private static bool ShouldIgnore(ProcMountLine line)
        {
            // Tests the file system type first, then mount point substrings, so a mount point
            // containing any of these paths is skipped whatever its type.
            if (line.FileSystemType == "tmpfs")
                return true;
            if (line.FileSystemType == "fuse")
                return true;
            if (line.FileSystemType == "sdcardfs")
                return true;

            if (line.MountPoint.Contains("/dev/mapper"))
                return true;
            if (line.MountPoint.Contains("/mnt/obb"))
                return true;
            if (line.MountPoint.Contains("/mnt/asec"))
                return true;
            if (line.MountPoint.Contains("/mnt/secure"))
                return true;
            if (line.MountPoint.Contains("/dev/block/vold"))
                return true;
            return false;
        }

        public override string ToString()
        {
            // Joins the raw file lines rather than the parsed entries, so skipped lines appear
            // too.
            return String.Join(Environment.NewLine, _lines);
        }
    }
}
