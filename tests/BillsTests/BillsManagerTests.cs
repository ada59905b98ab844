/*
 * Integration tests for BillsManager against real XML archive files: each test gets a fresh
 * temporary folder, points the shared manager at a new archive there through Settings, and checks
 * both the file and what the CRUD calls return. Because the manager is one instance per process,
 * every test that uses it reassigns Settings first, and parallel runs are switched off for the
 * assembly. Other tests cover how DAL failures surface, the trace switch, concurrent access, the
 * Bill entity's change events and reading an archive written by XmlSerializer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using BillsBusinessLogicLib;
using BillsDalLib;
using BillsEntityLib;
using Xunit;

// BillsManager and XmlDalBillsManager are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BillsTests
{
    public class BillsManagerTests : IDisposable
    {
        /// <summary>
        /// Namespace the archive's Bills and Bill elements carry; tests build and check XNames in
        /// it.
        /// </summary>
        private const string Schema = "http://tempuri.org/billschema.xsd";
        /// <summary>
        /// Fixed reference time, so date-window assertions do not depend on the clock.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 1, 12, 0, 0);
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own GUID-named folder, and
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// GetInstance returns the process-wide manager, so this is the same object in every test
        /// and its Settings carry over until reassigned.
        /// </summary>
        private readonly BillsManager manager = BillsManager.GetInstance();

        public BillsManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Points the manager at a fresh, randomly named archive in this test's folder and returns
        /// the path so the test can inspect or corrupt the file.
        /// </summary>
        private string Open(bool trace = false)
        {
            var archive = Path.Combine(folder, Guid.NewGuid() + ".xml");
            manager.Settings = new object[] { archive, trace };
            return archive;
        }

        private static Bill NewBill(string name, DateTime addedOn)
        {
            // Every helper bill is unpaid, costs 12.5 and falls due ten days after addedOn; Read
            // filters on addedOn.
            return new Bill(name, addedOn.AddDays(10), 12.5m, addedOn, BillStatus.Unpaid, Guid.NewGuid());
        }

        private Bill Insert(string name, DateTime addedOn)
        {
            var bill = NewBill(name, addedOn);
            manager.Insert(new Bills(bill));
            return bill;
        }

        [Fact]
        public void Settings_CreatesArchiveAndRejectsWrongShapeOrBadFile()
        {
            // The path passes through sub and back out with .., and the later assertion expects
            // Settings to hold the normalized path folder/bills.xml.
            var archive = Path.Combine(folder, "sub", "..", "bills.xml");
            manager.Settings = new object[] { archive, false };

            // Setting a path with no file yet must create an archive whose root is an empty Bills
            // element in the schema namespace.
            var root = XDocument.Load(archive).Root;
            Assert.Equal(XName.Get("Bills", Schema), root.Name);
            Assert.Empty(root.Elements());
            var full = Path.Combine(folder, "bills.xml");
            Assert.Equal(new object[] { full, false }, manager.Settings);

            // A one-element array and a non-string path are both refused; only the first one's
            // message is checked.
            var wrong = Assert.Throws<BillManagerException>(() => manager.Settings = new object[] { archive });
            Assert.Equal("Wrong settings", wrong.Message);
            Assert.Throws<BillManagerException>(() => manager.Settings = new object[] { 1, false });

            var notXml = Path.Combine(folder, "bad.xml");
            File.WriteAllText(notXml, "not xml");
            // A file that is not XML is refused too, and the previous settings stay in force.
            Assert.Throws<BillManagerException>(() => manager.Settings = new object[] { notXml, false });
            Assert.Equal(full, manager.Settings[0]);
        }

        [Fact]
        public void Insert_StoresEveryBill_AndEmptyInputWritesNothing()
        {
            var archive = Open();
            var bills = new Bills(NewBill("Rent", Day), NewBill("Power", Day));
            manager.Insert(bills);
            Assert.Equal(2, XDocument.Load(archive).Root.Elements().Count());
            Assert.All(bills.Items, b => Assert.Equal(b.Name, manager.ReadById(new Guid(b.ID)).Name));

            // With the archive removed, any write by the empty inserts would make the file
            // reappear; null, an empty Bills and one built from an empty array must all leave it
            // absent.
            File.Delete(archive);
            manager.Insert(null);
            manager.Insert(new Bills());
            manager.Insert(new Bills(new Bill[0]));
            Assert.False(File.Exists(archive));
        }

        [Fact]
        public void Read_ReturnsBillsStrictlyBetweenDates()
        {
            Open();
            Insert("AtFrom", Day);
            var inside = Insert("Inside", Day.AddHours(1));
            Insert("AtTo", Day.AddHours(2));

            // Bills added exactly at either bound are excluded: from Day to Day+2h returns only
            // the one added at Day+1h.
            var found = manager.Read(Day, Day.AddHours(2));
            Assert.Equal(new[] { inside.ID }, found.Items.Select(b => b.ID));

            // A window with no bills yields an empty Bills, not null.
            var none = manager.Read(Day.AddYears(1), Day.AddYears(2));
            Assert.NotNull(none);
            Assert.Empty(none.Items);
        }

        [Fact]
        public void ReadById_ReturnsEveryField_NullWhenUnknown_ThrowsOnEmptyGuid()
        {
            Open();
            var bill = new Bill("Water", Day.AddDays(5), 33.75m, Day, BillStatus.Paid, Guid.NewGuid());
            manager.Insert(new Bills(bill));

            var read = manager.ReadById(new Guid(bill.ID));
            // Comparing ToString output checks every printed field at once.
            Assert.Equal(bill.ToString(), read.ToString());
            Assert.Equal(BillStatus.Paid, read.BillStatus);
            // An unknown ID gives null, while Guid.Empty is rejected with ArgumentException.
            Assert.Null(manager.ReadById(Guid.NewGuid()));
            Assert.Throws<ArgumentException>(() => manager.ReadById(Guid.Empty));
        }

        [Fact]
        public void Update_ChangesFieldsAndKeepsId()
        {
            Open();
            var bill = Insert("Phone", Day);
            var id = new Guid(bill.ID);
            // The replacement carries its own fresh ID; Update must store the new fields under the
            // original ID instead.
            var changed = new Bill("Mobile", Day.AddDays(1), 99m, Day.AddHours(3), BillStatus.Paid, Guid.NewGuid());

            Assert.Equal(1, manager.Update(id, changed));
            var read = manager.ReadById(id);
            // Swapping the IDs in the expected string lets one comparison prove every other field
            // was copied.
            Assert.Equal(changed.ToString().Replace(changed.ID, bill.ID), read.ToString());
            Assert.Equal(0, manager.Update(Guid.NewGuid(), changed));
        }

        [Fact]
        public void Delete_RemovesOnce()
        {
            Open();
            var id = new Guid(Insert("Gas", Day).ID);
            Assert.Equal(1, manager.Delete(id));
            // A second delete of the same ID finds nothing and returns 0.
            Assert.Equal(0, manager.Delete(id));
            Assert.Null(manager.ReadById(id));
        }

        [Fact]
        public void DeleteMany_CountsRemovedBills()
        {
            Open();
            var a = new Guid(Insert("A", Day).ID);
            var b = new Guid(Insert("B", Day).ID);
            var kept = new Guid(Insert("C", Day).ID);

            // a appears twice and one GUID is unknown, yet only a and b are removed, so the count
            // is 2, not 4.
            Assert.Equal(2, manager.Delete(new[] { a, a, b, Guid.NewGuid() }));
            Assert.Equal(0, manager.Delete(new List<Guid>()));
            Assert.NotNull(manager.ReadById(kept));
        }

        [Fact]
        public async Task DalFailure_IsWrapped_AndReadersLockIsGivenBack()
        {
            var archive = Open();
            // Corrupting the archive after Open makes the DAL fail to load it; the manager must
            // wrap that in BillManagerException with a DalBillManagerException inside.
            File.WriteAllText(archive, "not xml");

            var e = Assert.Throws<BillManagerException>(() => manager.Read(Day, Day.AddDays(1)));
            Assert.IsType<DalBillManagerException>(e.InnerException);

            var id = Guid.NewGuid();
            // A well-formed archive with a non-numeric Amount instead gives a FormatException that
            // reaches the caller unwrapped, from both Read and ReadById.
            File.WriteAllText(archive, new XDocument(new XElement(XName.Get("Bills", Schema),
                new XElement(XName.Get("Bill", Schema), new XAttribute("ID", id),
                    new XElement(XName.Get("Name", Schema), "Bad"),
                    new XElement(XName.Get("DueDate", Schema), Day),
                    new XElement(XName.Get("AddedOn", Schema), Day.AddHours(1)),
                    new XElement(XName.Get("Amount", Schema), "twelve")))).ToString());
            Assert.Throws<FormatException>(() => manager.Read(Day, Day.AddDays(1)));
            Assert.Throws<FormatException>(() => manager.ReadById(id));

            // If a failed read had left its lock held, this insert would block; racing it against
            // a 10-second delay turns a hang into a failure.
            Open();
            var insert = Task.Run(() => Insert("After", Day));
            Assert.Same(insert, await Task.WhenAny(insert, Task.Delay(TimeSpan.FromSeconds(10))));
        }

        [Fact]
        public void TraceSwitch_FollowsSettings()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            // Trace.Listeners is global, so the listener is removed in finally to keep it out of
            // other tests.
            Trace.Listeners.Add(listener);
            try
            {
                Open(true);
                var traced = Insert("Traced", Day);
                // Reassigning Settings with false must switch tracing off again, so the second
                // insert's ID must not reach the log.
                Open(false);
                var silent = Insert("Silent", Day);
                listener.Flush();

                Assert.Contains("New element inserted:" + traced.ID, log.ToString());
                Assert.DoesNotContain(silent.ID, log.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public async Task ConcurrentInsertsAndReads_AllFinish()
        {
            Open();
            var ids = new ConcurrentBag<string>();
            // Eight tasks run five steps each: even-numbered tasks insert, giving 4 × 5 = 20
            // bills, while odd ones read the same window at the same time.
            var tasks = Enumerable.Range(0, 8).Select(n => Task.Run(() =>
            {
                for (var i = 0; i < 5; i++)
                {
                    if (n % 2 == 0)
                        ids.Add(Insert("T" + n, Day.AddMinutes(i)).ID);
                    else
                        manager.Read(Day.AddDays(-1), Day.AddDays(1));
                }
            }));

            var all = Task.WhenAll(tasks);
            // The 60-second cap turns a deadlock between readers and writers into a failure rather
            // than a hung run.
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(TimeSpan.FromSeconds(60))));
            var stored = manager.Read(Day.AddDays(-1), Day.AddDays(1)).Items.Select(b => b.ID);
            // The stored IDs must match the inserted ones exactly, so no insert was lost or
            // duplicated under contention.
            Assert.Equal(ids.OrderBy(i => i), stored.OrderBy(i => i));
        }

        [Fact]
        public void Entity_NotifiesChangesAndKeepsStatusInStep()
        {
            var bill = NewBill("Net", Day);
            var seen = new List<BillPropertyChangeEventArgs>();
            bill.PropertyChanged += (sender, args) => seen.Add((BillPropertyChangeEventArgs)args);

            bill.Amount = 40m;
            // Setting Status as text moves BillStatus with it, and setting BillStatus moves Status
            // back.
            bill.Status = "Paid";
            Assert.Equal(BillStatus.Paid, bill.BillStatus);
            bill.BillStatus = BillStatus.Unpaid;
            Assert.Equal("Unpaid", bill.Status);
            // Status parsing is case-sensitive: lowercase paid maps to BillStatus.Empty.
            bill.Status = "paid";
            Assert.Equal(BillStatus.Empty, bill.BillStatus);

            // Four assignments raise the five events listed, so one assignment raises two, and
            // every event carries the bill's ID as ChangedId.
            Assert.Equal(new[] { "Amount", "Status", "Status", "BillStatus", "Status" }, seen.Select(a => a.PropertyName));
            Assert.All(seen, a => Assert.Equal(bill.ID, a.ChangedId));

            Assert.Equal(BillStatus.Empty, BillHelper.Convert("Empty"));
            Assert.Equal(BillStatus.Unpaid, BillHelper.Convert("Unpaid"));
            Assert.Equal(BillStatus.Empty, BillHelper.Convert(null));

            var other = NewBill("Other", Day);
            // GetGuid returns the items' IDs as Guids in insertion order; an empty Bills gives
            // empty results.
            Assert.Equal(new[] { new Guid(bill.ID), new Guid(other.ID) }, new Bills(bill, other).GetGuid());
            Assert.Empty(new Bills().ToList());
            Assert.Empty(new Bills().GetGuid());
        }

        [Fact]
        public void XmlSerializedBills_AreReadBackByTheDal()
        {
            var archive = Path.Combine(folder, "serialized.xml");
            var bill = new Bill("Tax", Day.AddDays(30), 120.40m, Day, BillStatus.Unpaid, Guid.NewGuid());
            using (var file = File.Create(archive))
            {
                // Writing with XmlSerializer and reading through the manager checks that the
                // serializer's output and the DAL's XML format agree.
                new XmlSerializer(typeof(Bills)).Serialize(file, new Bills(bill));
            }

            manager.Settings = new object[] { archive, false };
            Assert.Equal(bill.ToString(), manager.ReadById(new Guid(bill.ID)).ToString());
        }
    }
}
