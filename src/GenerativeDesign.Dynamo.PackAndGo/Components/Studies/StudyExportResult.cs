/*
 * Carries the outcome of an export: a status, a message, the directory written to, and the
 * exception on failure. Completed keeps the exception null; Failed takes its message from the
 * exception.
 */
namespace GenerativeDesign.Dynamo.PackAndGo.Studies
{
    using System;

    public struct StudyExportResult
    {
        public ExportStatus Status { get; }

        public string Message { get; }

        public string Directory { get; }

        public Exception Exception { get; }

        public StudyExportResult(ExportStatus status, string message, string directory)
        {
            this.Status = status;
            this.Message = message;
            this.Directory = directory;
            this.Exception = null;
        }

        public StudyExportResult(ExportStatus status, string message, string directory, Exception exception)
            : this( status, message, directory )
        {
            this.Exception = exception;
        }

        public static StudyExportResult Failed(Exception exception)
        {
            // A null exception gives the fixed message "Something failed"; the directory is always
            // empty on failure.
            return new StudyExportResult(ExportStatus.Failed, exception?.Message ?? "Something failed", string.Empty, exception);
        }

        public static StudyExportResult Completed(string message, string directory)
        {
            return new StudyExportResult(ExportStatus.Completed, message, directory);
        }
    }
}
