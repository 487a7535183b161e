/*
 * Abstract base for asynchronous, cancellable file operations run by jobs.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs
{
    public abstract class FileActionBase
    {
        public abstract Task ExecuteAsync(CancellationToken cancellationToken);
    }
}
