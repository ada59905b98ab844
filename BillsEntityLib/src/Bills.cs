using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace BillsEntityLib
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://tempuri.org/billschema.xsd")]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [XmlRoot(Namespace="http://tempuri.org/billschema.xsd", IsNullable=false)]
    public class Bills
    {
        private Bill[] itemsField;

        public Bills()
        {
            this.itemsField = null;
        }

        public Bills(Bill item)
        {
            this.itemsField = new Bill[] {item};
        }

        public Bills(params Bill[] parameters)
        {
            this.itemsField = new Bill[parameters.Length];
            Array.Copy(parameters, this.itemsField, this.itemsField.Length);
        }

        public Bills(IEnumerable<Bill> list)
        {
            var li = new List<Bill>(list);
            this.itemsField = new Bill[li.Count];
            var i = 0;
            foreach (var item in list)
            {
                this.itemsField[i++] = item;
            }
        }


        [XmlElement("Bill")]
        public Bill[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        public Bill this[int index]
        {
            get
            {
                return this.itemsField[index];
            }
            set
            {
                this.itemsField[index] = value;
            }
        }

        /// <summary>
        ///     Convert the bills into a List
        /// </summary>
        /// <returns></returns>
        public List<Bill> ToList()
        {
            return (this.itemsField ?? new Bill[0]).ToList();
        }

        /// <summary>
        ///     Convert all the bills id's into a list of Guids
        /// </summary>
        public List<Guid> GetGuid()
        {
            var li = new List<Guid>();

            foreach (var bill in this.itemsField ?? new Bill[0])
            {
                li.Add(new Guid(bill.ID));
            }

            return li;
        }
    }

    [Serializable]
    public class BillPropertyChangeEventArgs : PropertyChangedEventArgs
    {
        private string changedIdField;

        public BillPropertyChangeEventArgs(string id, string propertyName) : base(propertyName)
        {
            this.changedIdField = id;
        }

        public string ChangedId
        {
            get
            {
                return this.changedIdField;
            }
        }
    }

    public enum BillStatus
    {
        /// <summary>
        ///     Unpaid
        /// </summary>
        Unpaid,

        /// <summary>
        ///     Paid
        /// </summary>
        Paid,

        /// <summary>
        ///     empty
        /// </summary>
        Empty
    }
}
