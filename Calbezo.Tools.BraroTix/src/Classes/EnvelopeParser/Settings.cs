/*
 * Holds fixed limits and worker thread counts as const fields, whose values are compiled into each
 * place that uses them.
 */
namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    internal class Settings
    {
        /// <summary>
        /// Each Max value equals its Number counterpart here (256 disks, 256 prefixes), so code
        /// using either name gets the same limit.
        /// </summary>
        public const int MaxNumberOfDisks = 256;
        public const int NumberOfDisks = 256;
        public const int MaxNumberOfPrefix = 256;
        public const int NumberOfPrefix = 256;

        public const int NumberOfManagementWorkerThreads = 17;
        public const int NumberOfClusterWorkerThreads = 1;
        public const int NumberOfTrafficWorkerThreads = 32;
        public const int NumberOfReplicationWorkerThreads = 2;

        public const int NumberOfFilesystemDirtyWorkers = 4;
        public const int NumberOfFilesystemLookupWorkers = 4;

        public const int NumberOfGatewayManagementThreads = 4;
        public const int NumberOfGatewayHeartbeatThreads = 1;

        public const int MaxStorageOperationStatistics = 16;

        public const int MaxPath = 2048;
        public const int MaxFileNameCharacters = 260;
        public const int MaxFileName = 1040; // 4 * Settings.MaxFileNameCharacters;

        public const int MaxTierName = 64;
    }
}
