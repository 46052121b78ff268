/*
 * Checks the in-memory pending-request lists the monitor works from. Entries are found and removed
 * either by database id plus project or by SAT request id. A blank SAT id never matches anything.
 * Enumerating GetAll survives removals from the same list, and two CLS_DescargasPendientes_BAL
 * instances see the same shared queue.
 */
using System.Collections.Generic;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using Xunit;

namespace AuditaNETCore.Tests
{
    /// <summary>The work lists the monitor rests on: matching and removing by id and project.</summary>
    public class PendingListsTests
    {
        /// <summary>
        /// Fills only the three keys the lists match on: Id, ProjectId and IdSolicitud.
        /// </summary>
        private static CLS_SolicitudInfo Request(int id, int project, string satId)
        {
            return new CLS_SolicitudInfo { Id = id, ProjectId = project, IdSolicitud = satId };
        }

        [Fact]
        public void PendingList_MatchesByIdAndProject_AndBlankSatIdNeverMatches()
        {
            var list = new CLS_SolicitudesPendientes_BAL();
            // The same Id 1 appears under projects 10 and 20, and the blank SAT ids are one null
            // and one empty, so each lookup below has to use both keys.
            list.Add(Request(1, 10, null));
            list.Add(Request(1, 20, "abc"));
            list.Add(Request(2, 10, ""));

            // Id 1 alone would also fit the project-10 entry, so getting ProjectId 20 back shows
            // that both keys must match.
            Assert.Equal(20, list.FindByIdAndIdProject(1, 20).ProjectId);
            Assert.Null(list.FindByIdAndIdProject(3, 10));
            Assert.Equal(1, list.Find("abc").Id);

            // The entry with Id 2 has the empty SAT id, yet the count stays 3, so an empty id
            // removes nothing.
            list.Remove("");
            Assert.Equal(3, list.Count());
            // Only the (1, 10) entry goes; the (1, 20) entry with the same Id stays, as the next
            // two asserts check.
            list.Remove(1, 10);
            Assert.Null(list.FindByIdAndIdProject(1, 10));
            Assert.NotNull(list.FindByIdAndIdProject(1, 20));
            list.Remove("abc");
            // After the three steps, only the (2, 10) entry is left.
            Assert.Equal(1, list.Count());
        }

        [Fact]
        public void GetAll_CanBeEnumeratedWhileTheListChanges()
        {
            var pending = new CLS_SolicitudesPendientes_BAL();
            pending.Add(Request(1, 10, "a"));
            pending.Add(Request(2, 10, "b"));
            // Removing while iterating GetAll must not break the loop, and every entry must still
            // be removed.
            foreach (var request in pending.GetAll()) pending.Remove(request);
            Assert.Equal(0, pending.Count());

            var imports = new CLS_ImportacionesPendientes_BAL();
            var queued = Request(8, 3, null);
            imports.Add(queued);
            // The imports list keeps the same rule, checked by the lookup afterwards rather than
            // by a count.
            foreach (var request in imports.GetAll()) imports.Remove(request);
            Assert.Null(imports.FindByIdAndIdProject(8, 3));
        }

        [Fact]
        public void QueueLists_AreSharedAndRemoveByIdAndProject()
        {
            var first = new CLS_DescargasPendientes_BAL();
            // A separate instance, which is expected to see what first added because both use the
            // shared static queue.
            var second = new CLS_DescargasPendientes_BAL();
            var request = Request(7, 3, null);
            first.Add(request);
            try
            {
                Assert.Same(request, second.FindByIdAndIdProject(7, 3));
                // The right id with the wrong project removes nothing.
                second.Remove(7, 4);
                Assert.NotNull(first.FindByIdAndIdProject(7, 3));
                second.Remove(7, 3);
                Assert.Null(first.FindByIdAndIdProject(7, 3));
            }
            finally
            {
                // Runs even when an assert fails, so the shared queue never carries this request
                // into other tests.
                first.Remove(request);
            }
        }
    }
}
