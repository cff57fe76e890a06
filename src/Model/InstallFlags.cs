using System;
using System.IO;
using StratumWin.Storage;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Model
{
    /// <summary>
    /// One-time facts about this install, as opposed to <see cref="UiSettings"/> (behaviour) and
    /// <see cref="LicenseService"/> (entitlement). Each flag exists to make exactly one thing
    /// happen exactly once for the machine: a best-effort device beacon the first time the binary
    /// makes sense of this Windows, and a modal that must not come back after it is dismissed.
    /// </summary>
    public sealed class InstallFlags
    {
        /// <summary>
        /// The first-launch assessment has been sent.
        /// </summary>
        public bool FirstLaunchReported { get; set; }

        /// <summary>
        /// The name denied-file prevention was last reported under, or null when none has been
        /// sent yet. This is the upgrade path: a denial roots the whole product in the user's own
        /// documents, and this has to own the denial a user already has on disk too.
        /// </summary>
        public string? MachineFitReportedVersion { get; set; }

        /// <summary>
        /// The "import your licensed settings" card is gone. Added with onboarding rather than
        /// inferred: a build that predates the card can still find a setting exported by this
        /// one, and without a flag it would ask for it again.
        /// </summary>
        public bool ImportGuideDismissed { get; set; }

        /// <summary>
        /// Which start the user chose, and to what — see
        /// <see cref="StratumWin.ViewModels.FirstRunChoice"/> for the tokens and the decision
        /// between them. A string rather than that enum so this file keeps meaning the same
        /// through a rename, and so existing installs simply read as unchosen.
        /// </summary>
        public string? FirstRunChoice { get; set; }

        /// <summary>
        /// Some licence key has been typed in on this install, at some point. The signal reminds
        /// a user of something they already did, so it has to be true of the human and not of any
        /// one copy of the key — hence a flag and never a fact confirmed against today's slot.
        /// </summary>
        public bool LicenseKeyEverStored { get; set; }

        /// <summary>
        /// The who's-this-for welcome has been seen (via a path or a dismissal). It exists so the
        /// personalisation can never arrive on a surface already being read.
        /// </summary>
        public bool OnboardingCompleted { get; set; }

        /// <summary>
        /// That welcome was closed without a path chosen. Kept apart from
        /// <see cref="OnboardingCompleted"/> because it answers a different question: the empty
        /// state is what a person who declined is steered to.
        /// </summary>
        public bool OnboardingDismissed { get; set; }

        /// <summary>
        /// That welcome's trial card has already been offered to a non-trialler — it surfaces once,
        /// ever. Per install by design: a freshly installed machine has never shown it and may.
        /// </summary>
        public bool PaidTourOffered { get; set; }

        /// <summary>
        /// The one moment a licence holder may be asked for their email address has been used.
        /// Paired with <see cref="OnboardingCompleted"/> rather than replacing it, because that
        /// flag's own truth conditions do not capture "already had its say".
        /// </summary>
        public bool FirstSaveEmailAsked { get; set; }

        /// <summary>
        /// The trial end sentence has been spoken to the person already, on this machine.
        /// </summary>
        public bool TrialEndedHere { get; set; }

        /// <summary>
        /// The subscription end sentence has been spoken — the same shape as
        /// <see cref="TrialEndedHere"/>.
        /// </summary>
        public bool SubscriptionEndedHere { get; set; }

        /// <summary>
        /// Lets a test steer <see cref="FilePath"/> onto a scratch directory without going through
        /// the process-wide LocalAppData environment variable. Null in production.
        /// </summary>
        internal static string? DirectoryOverride { get; set; }

        /// <summary>
        /// Read on every access, so setting the override takes effect for later FilePath reads
        /// without a restart.
        /// </summary>
        private static string Directory =>
            DirectoryOverride
            ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Stratum");

        internal static string FilePath => Path.Combine(Directory, "install-flags.json");

        /// <summary>The directory itself — what a restore writes into.</summary>
        internal static string StoreDirectory => Directory;

        /// <summary>
        /// Indented output only affects layout; property names keep their C# casing, so renaming a
        /// property orphans its stored value.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new()
        {
            WriteIndented = true,
        };

        /// <summary>
        /// Why the last <see cref="Save"/> could not write, or null when it did. These flags are
        /// what keep a first-launch report, a retired import and a resolved denial from being
        /// sent a second time — losing one permanently when the disk refuses the write is the
        /// repetition bug, so the outcome is recorded where it can be heard about rather than
        /// discarded.
        /// </summary>
        public static string? LastSaveError { get; private set; }

        /// <summary>True when the flags file existed but could not be decoded at last load.</summary>
        public static bool LastLoadWasUnreadable { get; private set; }

        /// <summary>
        /// True when the flags file might exist but could not be opened this session — a hold, or
        /// a parent path someone claimed. Set only by that fault, so <c>false</c> still means
        /// <i>absent and known fresh</i> (the first-run premise every caller relies on).
        /// </summary>
        public static bool LastLoadWasUnavailable { get; private set; }

        /// <summary>
        /// A session-shaped line about the last save or load outcome, or null when both were
        /// quiet.
        /// </summary>
        public static string? StorageFaultSummary
        {
            get
            {
                // A save error outranks both load faults, so the summary reports only the most
                // recent write failure when there is one.
                if (LastSaveError is { } saveError)
                    return $"Install flags: not saved ({saveError})";
                // Unavailable is checked before unreadable, so only one load fault is ever
                // reported.
                if (LastLoadWasUnavailable)
                    return $"Install flags: {FilePath} exists but could not be opened; this launch ran on defaults and the file was left untouched.";
                return LastLoadWasUnreadable
                    ? $"Install flags: {FilePath} was unreadable and was quarantined; this launch ran on defaults."
                    : null;
            }
        }

        /// <returns>True when the flags reached disk; the outcome is always recorded in
        /// <see cref="LastSaveError"/>.</returns>
        public bool Save()
        {
            // Only StratumFileWriteException is caught; any other exception propagates and leaves
            // LastSaveError as it was.
            try
            {
                // The same atomic, commit-verifying write as settings.json — a plain write answers
                // a momentarily denied commit with the half-written prefix a reader then reads as
                // "no flags".
                AtomicFile.WriteJson(FilePath, this, Options);
                // A successful write clears an earlier error, so the summary reflects only the
                // latest save.
                LastSaveError = null;
                return true;
            }
            catch (StratumFileWriteException ex)
            {
                // The exception message is kept for StorageFaultSummary; the flags stay in memory
                // as they were, and a later Save can retry.
                LastSaveError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The spoken-once marker for the session-ended sentences. Empty means the sentence has
        /// never been spoken.
        /// </summary>
        public string SessionMarker { get; set; } = string.Empty;
    }
}
