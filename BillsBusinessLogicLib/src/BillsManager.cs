/*
 * Puts the data access layer from XmlDalBillsManager.GetInstance behind the IBillsManager
 * operations, and hands out one shared instance through GetInstance. Each operation checks its
 * arguments first, then forwards the call to that layer. Any DalBillManagerException is rethrown
 * as a BillManagerException that keeps the original as its inner exception; other exceptions pass
 * through unchanged. Settings is passed straight to the data layer, so a configuration change is
 * seen by every caller of the shared instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BillsDalLib;
using System.Runtime.Serialization;
using BillsEntityLib;

namespace BillsBusinessLogicLib
{
    public class BillsManager : IBillsManager
    {
        /// <summary>
        /// Thread safe singleton implementation.
        /// </summary>
        private static BillsManager _manager;

        /// <summary>
        /// Internal DAL.
        /// </summary>
        private readonly IDalBillsManager _dalManager;

        /// <summary>
        /// Thread locking mechanism.
        /// </summary>
        static object lockObject = new object();

        /// <summary>
        /// Trace switch.
        /// </summary>
        private static BooleanSwitch _bSwitch;

        #region Constructor/Initailizer

        /// <summary>
        /// Private constructor.
        /// </summary>
        /// <remarks>
        /// No calls to base constructo as the base is System.Object and is not required.
        /// </remarks>
        private BillsManager()
        {
            // The data layer is fetched once here and kept for the life of the instance; every
            // operation below goes through it.
            _dalManager = XmlDalBillsManager.GetInstance();

            // Reads the switch named "BooleanSwitch" from the application config. The field is
            // static, so each construction replaces it.
            _bSwitch = new BooleanSwitch("BooleanSwitch", "Switch from config file");

            if (_bSwitch.Enabled)
            {
                Trace.TraceInformation("Singleton Instance Created:" +  GetType().ToString());
            }
         }

        /// <summary>
        /// Chaining to this() sets _dalManager before Settings is assigned; without it the
        /// assignment would throw a NullReferenceException.
        /// </summary>
        private BillsManager(params object[] settings): this()
        {
            _dalManager.Settings = settings;
        }

        #endregion
        #region IBillManager Members

        /// <summary>
        /// Gets the shared manager instance.
        /// </summary>
        public static BillsManager GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check stops a
            // thread that was waiting on the lock from building a second instance after another
            // thread already built one.
            if (_manager == null)
            {
                lock (lockObject)
                {
                    if (_manager == null)
                        _manager = new BillsManager();
                }
            }
            return _manager;
        }

        /// <see cref="IBillsManager.Read" />
        public Bills Read(DateTime fromDate, DateTime toDate)
        {
            try
            {
                return _dalManager.Read(fromDate, toDate);
            }
            // To consume DAL custom errors.
            catch (DalBillManagerException dalException)
            {
                // The data-layer message is copied, and the data-layer exception is kept as the
                // inner exception, so callers only need to catch BillManagerException.
                throw new BillManagerException(dalException.Message, dalException);
            }
            
        }

        /// <see cref="IBillsManager.ReadById" />
        public Bill ReadById(Guid guid)
        {
            // Only Guid.Empty is rejected. A Guid cannot be null, so the "null" in the message
            // refers to the empty value.
            if (Guid.Empty == guid)
            {
                throw new ArgumentException("guid argument cannot be null");
            }
            try
            {
                return _dalManager.ReadById(guid);
            }
                // To consume DAL custom errors.
            catch (DalBillManagerException dalException)
            {
                throw new BillManagerException(dalException.Message, dalException);
            }
        }


        /// <see cref="IBillsManager.Insert" />
        public void Insert(Bills bill)
        {
            // A null Bills, a null Items, or an empty Items returns silently without calling the
            // data layer, so callers get no signal that nothing was stored.
            if (bill == null || bill.Items == null || bill.Items.Count() == 0)
            {
                return;
            }
            // Secure call to dal.
            try
            {
                _dalManager.Insert(bill);
            }
                // To consume DAL custom errors.
            catch (DalBillManagerException dalException)
            {
                throw new BillManagerException(dalException.Message, dalException);
            }

        }


        /// <see cref="IBillsManager.Delete(Guid)" />
        public Int32 Delete(Guid billId)
        {
            // As in ReadById, only Guid.Empty is rejected before the data layer is called.
            if(Guid.Empty == billId)
                throw new ArgumentException("billId argument cannot be null");

            try
            {
                return _dalManager.Delete(billId);
            }
            catch (DalBillManagerException dalException)
            {
                throw new BillManagerException(dalException.Message, dalException);
            }
            
        }

        /// <see cref="IBillsManager.Delete(IEnumerable{Guid})" />
        public Int32 Delete(IEnumerable<Guid> guids)
        {
            // A null or empty sequence returns 0 without calling the data layer. Count() walks the
            // whole sequence, and the data layer may walk it again, so a lazy sequence can be
            // evaluated twice.
            if (guids == null || guids.Count() == 0)
                return 0;

            try
            {
                return _dalManager.Delete(guids);
            }
            catch ( DalBillManagerException dalException )
            {
                throw new BillManagerException(dalException.Message, dalException);
            }
        }

        /// <see cref="IBillsManager.Update" />
        public Int32 Update(Guid billId, Bill newBill)
        {
            // Only billId is checked here; newBill is passed to the data layer as given, even when
            // it is null.
            if (Guid.Empty == billId)
            {
                throw new ArgumentException("billId argument cannot be null");
            }
            try
            {
                return _dalManager.Update(billId, newBill);
            }
            catch (DalBillManagerException dalException)
            {
                throw new BillManagerException(dalException.Message, dalException);
            }
        }


        /// <see cref="IBillsManager.Settings" />
        public Object[] Settings
        {
            // The getter has no try block, so an exception from the data layer comes out
            // unwrapped, unlike the setter.
            get
            {
                return _dalManager.Settings;
            }
            set
            {
                try
                {
                    _dalManager.Settings = value;
                }
                catch (DalBillManagerException dalException)
                {
                    throw new BillManagerException(dalException.Message, dalException);
                }
            }
        }


        #endregion
    }

    
    
    #region Bill Manager Specific Exceptions
    /// <summary>
    /// Serializable, together with the protected constructor below, lets the exception be
    /// serialized and rebuilt with its message and inner exception.
    /// </summary>
    [Serializable()]
    public class BillManagerException: Exception
    {
        public BillManagerException()
            : base()
        {
        }

        public BillManagerException(string message)
            : base(message)
        {
        }

        public BillManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected BillManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    #endregion

}
