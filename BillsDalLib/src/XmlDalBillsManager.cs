using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Xml.Linq;
using System.Globalization;
using System.Text;
using System.Threading;
using BillsEntityLib;

namespace BillsDalLib
{
    /// <summary>
    /// Sigleton class. Xml implementation of IDalBillsManager.
    /// </summary>
    public class XmlDalBillsManager : IDalBillsManager
    {
        #region Constructors for Singleton Pattern
        private XmlDalBillsManager()
        {
            _bSwitch = new BooleanSwitch("BooleanSwitch", "Switch from config file");
            if (_bSwitch.Enabled)
            {
                Trace.TraceInformation("Singleton Instance Created:" + this.GetType().ToString());
            }
        }

        private XmlDalBillsManager(string archive) : this()
        {
            archive = Path.GetFullPath(archive);
            if (string.IsNullOrEmpty(archive))
            {
                CreateArchiveFile(archive);
            }
            _archive = archive;
        }
        #endregion

        #region Singleton Pattern with SynchronizationLock
        private static XmlDalBillsManager _manager = null;
        private static object lockObject = new object();

        public static XmlDalBillsManager GetInstance()
        {
            if (_manager == null)
            {
                lock (lockObject)
                {
                    if (_manager == null)
                    {
                        _manager = new XmlDalBillsManager();
                    }
                }
            }
            return _manager;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Load or create a new archive file
        /// </summary>
        /// <returns>Xml document</returns>
        private XDocument GetArchive()
        {
            if (string.IsNullOrEmpty(_archive))
            {
                throw new DalBillManagerException("Path to archive is null");
            }

            if (!File.Exists(_archive))
            {
                return CreateArchiveFile(_archive);
            }

            XDocument doc = null;
            try
            {
                doc = XDocument.Load(_archive);
            }
            catch (Exception e)
            {
                throw new DalBillManagerException(e.Message);
            }
            return doc;
        }

        /// <summary>
        /// Creates a new achive file with schema-based structure
        /// </summary>
        /// <param name="fileName">Path to archive file</param>
        /// <returns></returns>
        private XDocument CreateArchiveFile(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new DalBillManagerException("Path to archive is null");
            }
            var permission = new FileIOPermission(FileIOPermissionAccess.Write, Path.GetFullPath(fileName));

            try
            {
                permission.Demand();
            }
            catch (SecurityException exception)
            {
                if (_bSwitch.Enabled)
                {
                    Trace.TraceError("SecurityException - Message:" + exception.Message + "\nStackTrace:" + exception.StackTrace);
                }
                throw;
            }

            #region xml file structure
            // declaring XML structure
            var doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", null),
                new XElement(BILLS));
            if (doc.Root != null)
            {
                doc.Root.Add(
                    new XAttribute(XNamespace.Xmlns + "xsi", XSI),
                    new XAttribute(XNamespace.Xmlns + "xsd", XSD));
            }
            #endregion

            try
            {
                doc.Save(fileName);
            }
            catch(Exception)
            {
                if (_bSwitch.Enabled)
                {
                    Trace.TraceError("Archive wasnt created:" + fileName);
                }
                throw new DalBillManagerException("Cannot save Xml file. Review the path");
            }

            if (_bSwitch.Enabled)
            {
                Trace.TraceInformation("Archive created:" + fileName);
            }
            
            return doc;
        }
        #endregion

        #region IDalBillsManager methods implementation
        /// <summary>
        /// Read all bills records between givens Dates from xml archive
        /// </summary>
        /// <param name="fromDate">initial Date</param>
        /// <param name="toDate">final Date</param>
        /// <returns>
        /// If found return Bills - othewise returns a null pointer
        /// </returns>
        public Bills Read(DateTime fromDate, DateTime toDate)
        {
            // Turnstyle is used only by WriterThreads.
            // The ReaderThreads must pass over such barrier
            Turnstyle.WaitOne();
            // Taking and at once giving back Turnstyle lets a reader pass freely, but it blocks
            // here while a writer holds Turnstyle, so a waiting writer is not starved by readers
            // that keep arriving.
            Turnstyle.Release();

            #region ReaderThreads critical section 1
            lock (ReadersLock)
            {
                // _totalreaders counts the total readers in the critical zone
                _totalreaders++;

                // If there is one reader in critical section 2, it wont allow entry of any WriteThreads.
                if (_totalreaders == 1)
                {
                    // Only the first reader takes RoomEmpty for the whole group, and the last one
                    // out gives it back, so writers wait until no reader is left inside.
                    RoomEmpty.WaitOne();
                }
            }
            #endregion

            XDocument doc = null;
            try
            {
                doc = GetArchive();
            }
            catch
            {
                // If the archive cannot be loaded, the reader count is rolled back here; otherwise
                // RoomEmpty would stay taken and every writer would block for good.
                lock (ReadersLock)
                {
                    _totalreaders--;
                    if (_totalreaders == 0)
                    {
                        RoomEmpty.Release();
                    }
                }
                throw;
            }
            
            var bills = new List<Bill>();
            try
            {
                // Both bounds are strict: a bill added exactly at fromDate or toDate is left out.
                // ADDEDON is parsed with the invariant culture, so the file must hold invariant date
                // text.
                IEnumerable<XElement> result =
                    from el in doc.Elements(BILLS).Elements(BILL)
                    where Convert.ToDateTime(el.Element(ADDEDON).Value, CultureInfo.InvariantCulture).CompareTo(fromDate) > 0
                    && Convert.ToDateTime(el.Element(ADDEDON).Value, CultureInfo.InvariantCulture).CompareTo(toDate) < 0
                    select el;

                foreach (var bill in result.ToList())
                {
                    if (bill != null)
                    {
                        bills.Add(new Bill(
                            name: bill.Element(NAME).Value,
                            dueDate: Convert.ToDateTime(bill.Element(DUEDATE).Value, CultureInfo.InvariantCulture),
                            amount: Convert.ToDecimal(bill.Element(AMOUNT).Value, CultureInfo.InvariantCulture),
                            addedOn: Convert.ToDateTime(bill.Element(ADDEDON).Value, CultureInfo.InvariantCulture),
                            status: BillHelper.Convert(bill.Element(STATUS).Value),
                            id: new Guid(bill.Attribute(ID).Value)));
                    }
                }
            }
            finally
            {
                #region ReaderThreads critical section 2
                // This must run after the query has been copied into the list, so that no writer
                // changes the file while it is being read. It runs in finally, so a record that cannot
                // be parsed still gives back the reader slot.
                lock (ReadersLock)
                {
                    _totalreaders--;
                    if (_totalreaders == 0)
                    {
                        RoomEmpty.Release();
                    }
                }
                #endregion
            }

            // An empty range still returns a Bills object, never null.
            return new Bills(bills);
        }
        
        /// <summary>
        /// Read a Bill object with same ID
        /// </summary>
        /// <param name="id">Guid ID of Bill record</param>
        /// <returns>
        /// If found return a Bill - othewise returns a null pointer
        /// </returns>
        public Bill ReadById(Guid guid)
        {
            // Guid.Empty is never looked up and gives null without touching any lock.
            if (guid == Guid.Empty)
            {
                return null;
            }

            // Turnstyle is used only by WriterThreads.
            // The ReaderThreads must pass over such barrier
            Turnstyle.WaitOne();
            Turnstyle.Release();

            #region ReaderThreads critical section 1
            lock (ReadersLock)
            {
                // _totalreaders counts the total readers in the critical zone
                _totalreaders++;

                // If there is one reader in critical section 2, it wont allow entry of any WriteThreads.
                if (_totalreaders == 1)
                {
                    RoomEmpty.WaitOne();
                }
            }
            #endregion

            XDocument doc = null;
            try
            {
                doc = GetArchive();
            }
            catch
            {
                lock (ReadersLock)
                {
                    _totalreaders--;
                    if (_totalreaders == 0)
                    {
                        RoomEmpty.Release();
                    }
                }
                throw;
            }

            string idStr = guid.ToString();
            IEnumerable<XElement> result =
                from record in doc.Elements(BILLS).Elements(BILL)
                where (string)record.Attribute(ID) == idStr
                select record;

            var res = result.ToList();

            // This early return must give back the reader slot first, just as the normal path does
            // below.
            if (res.Count() == 0)
            {
                lock (ReadersLock)
                {
                    _totalreaders--;
                    if (_totalreaders == 0)
                    {
                        RoomEmpty.Release();
                    }
                }
                return null;
            }

            // If several records share the ID, only the first one in document order is returned.
            XElement element = res.ElementAt(0);

            if (element != null)
            {
                try
                {
                    string name = element.Element(NAME).Value;
                    DateTime dueDate = Convert.ToDateTime(element.Element(DUEDATE).Value, CultureInfo.InvariantCulture);
                    decimal amount = Convert.ToDecimal(element.Element(AMOUNT).Value, CultureInfo.InvariantCulture);
                    DateTime addedOn = Convert.ToDateTime(element.Element(ADDEDON).Value, CultureInfo.InvariantCulture);
                    BillStatus status = BillHelper.Convert(element.Element(STATUS).Value);
                    Guid id = new Guid(element.Attribute(ID).Value);
                    return new Bill(name, dueDate, amount, addedOn, status, id);
                }
                finally
                {
                    #region ReaderThreads critical section 2
                    // In finally, so a record that cannot be parsed still gives back the reader slot.
                    lock (ReadersLock)
                    {
                        _totalreaders--;
                        if (_totalreaders == 0)
                        {
                            RoomEmpty.Release();
                        }
                    }
                    #endregion
                }
            }

            return null;
        }

        /// <summary>
        /// Insert new Bills record into xml file concurrently
        /// </summary>
        /// <param name="bills">container of Bill</param>
        public void Insert(Bills bills)
        {
            // A null container or a null item list is ignored quietly, and the file is not
            // written.
            if (bills == null || bills.Items == null)
            {
                return;
            }

            // Writers take Turnstyle first, which holds back new readers, and then RoomEmpty,
            // which waits until the readers already inside have left. Every writer must keep this
            // order.
            Turnstyle.WaitOne();
            // 1st WriterThread pass thought the turnstyle barrier
            RoomEmpty.WaitOne();

            try
            {
                // Because the turnstyle is closed and now is empty. The others WriterThreads are self-blocked. So any others threads 
                // dont must manipulate the Bill archive, but the ReaderThread can. 
                
                XDocument doc = GetArchive();
                XElement rootElement = doc.Root;
                foreach (var bill in bills.ToList())
                {
                    // Values are written by XElement's own formatting, which the readers later
                    // parse with the invariant culture.
                    XElement billElement = new XElement(BILL,
                                                    new XAttribute(ID, bill.ID),
                                                    new XElement(NAME, bill.Name),
                                                    new XElement(DUEDATE, bill.DueDate),
                                                    new XElement(AMOUNT, bill.Amount),
                                                    new XElement(ADDEDON, bill.AddedOn),
                                                    new XElement(STATUS, bill.Status));
                    // Bills are appended whether or not their ID is already present, so duplicate
                    // IDs can build up in the file.
                    rootElement?.Add(billElement);
                    if (_bSwitch.Enabled)
                    {
                        Trace.TraceInformation("New element inserted:" + bill.ID.ToString());
                    }
                }

                // The whole document is written back only after every bill has been added, so one
                // Save covers the full batch.
                doc.Save(_archive);
            }
            catch
            {
                // The finally block below gives back both semaphores even when loading or saving
                // throws.
                throw;
            }
            finally
            {
                // 2sd WriterThread release the turnstyle access so other WriterThread can enter
                Turnstyle.Release();
                // Now it is not empty so more others WriteThreads can pass to Turnstyle barrier, and now they are blocked by semaphore
                RoomEmpty.Release();
            }
        }

        /// <summary>
        /// Deletes one Bills record from xml file concurrently
        /// </summary>
        /// <param name="guid">Guid ID of Bill record</param>
        /// <returns>Counting of removed Bill records</returns>
        public int Delete(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                return 0;
            }

            Turnstyle.WaitOne();
            // 3rd WriterThread pass thought the turnstyle barrier
            RoomEmpty.WaitOne();

            int counter = 0;
            try
            {
                // Because the turnstyle is closed and now is empty. The others WriterThreads are self-blocked. So any others threads 
                // dont must manipulate the Bill archive, but the ReaderThread can. 

                XDocument doc = GetArchive();
                string strBill = guid.ToString();

                IEnumerable<XElement> result =
                    from bills in doc.Elements(BILLS).Elements(BILL)
                    where (string)bills.Attribute(ID) == strBill
                    select bills;
                // Every record with a matching ID is counted and removed, so the result can be
                // more than 1.
                counter = result.Count();

                if (counter != 0)
                {
                    // The query is copied to a list first, because removing nodes while the lazy
                    // query still runs would disturb the enumeration.
                    var listResult = result.ToList();
                    foreach (var xRecord in listResult)
                    {
                        xRecord.Remove();
                    }
                }
                // The file is saved even when nothing matched.
                doc.Save(_archive);
            }
            catch
            {
                throw;
            }
            finally
            {
                // 4th WriterThread release the turnstyle access so other WriterThread can enter
                Turnstyle.Release();
                // Now it is not empty so more others WriteThreads can pass to Turnstyle barrier, and now they are blocked by semaphore
                RoomEmpty.Release();
            }

            return counter;
        }

        /// <summary>
        /// Deletes several Bills records from xml file concurrently
        /// </summary>
        /// <param name="guids">one Guid ID or a group of Guids ID of Bill records</param>
        /// <returns>Counting of removed Bill records</returns>
        public int Delete(IEnumerable<Guid> guids)
        {
            Turnstyle.WaitOne();
            // 5th WriterThread pass thought the turnstyle barrier
            RoomEmpty.WaitOne();

            int counter = 0;
            try
            {
                // Because the turnstyle is closed and now is empty. The others WriterThreads are self-blocked. So any others threads 
                // dont must manipulate the Bill archive, but the ReaderThread can. 

                XDocument doc = GetArchive();
                // A null guids throws here, inside the try, so the locks are still given back.
                // Duplicate GUIDs count only once, since the second pass finds nothing left.
                foreach (var bill in guids)
                {
                    string strBill = bill.ToString();
                    IEnumerable<XElement> result =
                        from bills in doc.Elements(BILLS).Elements(BILL)
                        where (string)bills.Attribute(ID) == strBill
                        select bills;
                    counter += result.Count();

                    if (result.Count() != 0)
                    {
                        var listResult = result.ToList();
                        foreach (var xRecord in listResult)
                        {
                            xRecord.Remove();
                        }
                    }
                }
                
                doc.Save(_archive);
            }
            catch
            {
                throw;
            }
            finally
            {
                // 6th WriterThread release the turnstyle access so other WriterThread can enter
                Turnstyle.Release();
                // Now it is not empty so more others WriteThreads can pass to Turnstyle barrier, and now they are blocked by semaphore
                RoomEmpty.Release();
            }
            return counter;
        }
        
        /// <summary>
        /// Update record ID of Bill object with new information
        /// </summary>
        /// <param name="billId">Old record ID of Bill object</param>
        /// <param name="newBill">New record of Bill object</param>
        /// <returns>Counting of updated records</returns>
        public int Update(Guid billId, Bill newBill)
        {
            if (billId == Guid.Empty || newBill == null)
            {
                return 0;
            }

            Turnstyle.WaitOne();
            // 7th WriterThread pass thought the turnstyle barrier
            RoomEmpty.WaitOne();

            int counter = 0;
            try
            {
                // Because the turnstyle is closed and now is empty. The others WriterThreads are self-blocked. So any others threads 
                // dont must manipulate the Bill archive, but the ReaderThread can. 

                XDocument doc = GetArchive();
                string strBill = billId.ToString();
                IEnumerable<XElement> result =
                    from record in doc.Elements(BILLS).Elements(BILL)
                    where (string)record.Attribute(ID) == strBill
                    select record;
                // Only the child elements are replaced; the ID attribute keeps billId, even if
                // newBill carries a different ID.
                counter = result.Count();

                if(counter != 0)
                {
                    var listResult = result.ToList();
                    foreach (var xRecord in listResult)
                    {
                        xRecord.SetElementValue(NAME, newBill.Name);
                        xRecord.SetElementValue(DUEDATE, newBill.DueDate);
                        xRecord.SetElementValue(AMOUNT, newBill.Amount);
                        xRecord.SetElementValue(ADDEDON, newBill.AddedOn);
                        xRecord.SetElementValue(STATUS, newBill.Status);

                        if (_bSwitch.Enabled)
                        {
                            Trace.TraceInformation("Element Updated:" + billId.ToString());
                        }
                    }
                }
                
                doc.Save(_archive);
            }
            catch
            {
                throw;
            }
            finally
            {
                // 8th WriterThread release the turnstyle access so other WriterThread can enter
                Turnstyle.Release();
                // Now it is not empty so more others WriteThreads can pass to Turnstyle barrier, and now they are blocked by semaphore
                RoomEmpty.Release();
            }

            return counter;
        }

        /// <summary>
        /// Gets or sets a new settings for internal use of class
        /// </summary>
        public object[] Settings
        {
            get
            {
                // The getter returns [archive path, trace enabled], the same shape the setter
                // expects.
                return new object[] { _archive, _bSwitch.Enabled };
            }
            set
            {
                // The setter needs exactly 2 items: a string path, then a bool. A null item throws
                // NullReferenceException from GetType rather than this exception.
                if (value.Length != 2 || value.Length == 0 
                    || value[0].GetType() != typeof(string) || value[1].GetType() != typeof(bool))
                {
                    throw new DalBillManagerException("Wrong settings");
                }
                
                string oldArchive = this._archive;
                // The path is changed before it is checked, and is put back to the old path only
                // if the load fails. A failure while creating the file leaves the new path in
                // place.
                _archive = Path.GetFullPath((string)value[0]);

                _bSwitch.Enabled = (bool)value[1];
               
                // check if file is created otherwise create it
                if (!File.Exists(_archive))
                {
                    CreateArchiveFile(_archive);
                }

                // test if file is read, throw exception otherwise
                try
                {
                    GetArchive();
                }
                catch (DalBillManagerException)
                {
                    // The old path is restored so the manager keeps using the archive that last
                    // worked.
                    _archive = oldArchive;
                    throw;
                }
            }
        }
        #endregion

        #region Variables. Solutions for parallel tasks (WriterThreads) and to improve concurrency in data manipulation (ReaderThreads)
        /// <summary>
        /// Type XName for constructing the Xml within LINQ notation
        /// </summary>
        private readonly XName BILLS = SCHEMA + "Bills";
        /// <summary>
        /// Every element name is in the SCHEMA namespace, but the ID attribute has no namespace. A
        /// file written in any other namespace yields no records.
        /// </summary>
        private readonly XName BILL = SCHEMA + "Bill";
        private readonly XName NAME = SCHEMA + "Name";
        private readonly XName DUEDATE = SCHEMA + "DueDate";
        private readonly XName AMOUNT = SCHEMA + "Amount";
        private readonly XName ADDEDON = SCHEMA + "AddedOn";
        private readonly XName STATUS = SCHEMA + "Status";
        private readonly XName ID = "ID";

        /// <summary>
        /// Constant namesspaces
        /// </summary>
        private const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XSD = "http://www.w3.org/2001/XMLSchema";
        private readonly static XNamespace SCHEMA = "http://tempuri.org/billschema.xsd";

        /// <summary>
        /// Here we use semaphore as a tool of synchronization
        /// </summary>
        private string _archive;
        /// <summary>
        /// _bSwitch is static but is created in the instance constructor, so it exists only after
        /// the first instance has been built.
        /// </summary>
        static BooleanSwitch _bSwitch;
        /// <summary>
        /// Turnstyle acts as a binary gate between readers and writers; the large maximum only
        /// stops Release from throwing.
        /// </summary>
        private readonly static Semaphore Turnstyle = new Semaphore(1, 65535);
        /// <summary>
        /// RoomEmpty is held either by one writer or by the group of readers as a whole, never both
        /// at once.
        /// </summary>
        private readonly static Semaphore RoomEmpty = new Semaphore(1, 1);
        /// <summary>
        /// _totalreaders is read and changed only under ReadersLock.
        /// </summary>
        private static int _totalreaders = 0;
        private readonly static object ReadersLock = new object();
        #endregion
    }
}
