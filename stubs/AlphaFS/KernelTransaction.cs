// Stand-in for AlphaFS's Alphaleonis.Win32.Filesystem.KernelTransaction: file changes staged in memory and applied when the System.Transactions transaction commits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;

namespace Alphaleonis.Win32.Filesystem
{
    public sealed class KernelTransaction : IEnlistmentNotification
    {
        // Full path -> staged content; null stages a delete.
        private readonly Dictionary<string, byte[]> _staged = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _prepared = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly string _id = Guid.NewGuid().ToString("N");
        private bool _ended;

        public KernelTransaction(Transaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            if (transaction.TransactionInformation.Status != TransactionStatus.Active) throw new TransactionException("The transaction is not active.");
            // Enlisted as a volatile resource, so the transaction needs no distributed
            // coordinator, unlike AlphaFS, which obtains a kernel transaction handle through the
            // transaction's DTC form.
            transaction.EnlistVolatile(this, EnlistmentOptions.None);
        }

        // Null: not staged, the file system decides. Otherwise (true, content) or (false, null) for a staged delete.
        internal bool? TryGetStaged(string path, out byte[] content)
        {
            lock (_staged)
            {
                CheckActive();
                if (!_staged.TryGetValue(Path.GetFullPath(path), out content)) return null;
                return content != null;
            }
        }

        internal void Stage(string path, byte[] content)
        {
            lock (_staged)
            {
                CheckActive();
                _staged[Path.GetFullPath(path)] = content;
            }
        }

        private void CheckActive()
        {
            if (_ended) throw new TransactionException("The kernel transaction has already ended.");
        }

        // Prepare writes each staged content to a file beside its target, so that commit only has to move them in place.
        void IEnlistmentNotification.Prepare(PreparingEnlistment enlistment)
        {
            try
            {
                lock (_staged)
                {
                    foreach (var change in _staged.Where(c => c.Value != null))
                    {
                        var temp = change.Key + "." + _id + ".ktx";
                        _prepared[change.Key] = temp;
                        System.IO.File.WriteAllBytes(temp, change.Value);
                    }
                }
                enlistment.Prepared();
            }
            catch (Exception ex)
            {
                DeletePrepared();
                enlistment.ForceRollback(ex);
            }
        }

        void IEnlistmentNotification.Commit(Enlistment enlistment)
        {
            lock (_staged)
            {
                // Files are replaced one after another by a delete and a move, unlike AlphaFS,
                // where the kernel transaction manager applies the changes of the commit together.
                foreach (var change in _staged)
                {
                    if (System.IO.File.Exists(change.Key)) System.IO.File.Delete(change.Key);
                    if (change.Value != null) System.IO.File.Move(_prepared[change.Key], change.Key);
                }
                End();
            }
            enlistment.Done();
        }

        void IEnlistmentNotification.Rollback(Enlistment enlistment)
        {
            lock (_staged)
            {
                DeletePrepared();
                End();
            }
            enlistment.Done();
        }

        void IEnlistmentNotification.InDoubt(Enlistment enlistment) => ((IEnlistmentNotification)this).Rollback(enlistment);

        private void DeletePrepared()
        {
            foreach (var temp in _prepared.Values.Where(System.IO.File.Exists)) System.IO.File.Delete(temp);
        }

        private void End()
        {
            _ended = true;
            _staged.Clear();
            _prepared.Clear();
        }
    }
}
