using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BillsEntityLib
{
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [XmlType(Namespace="http://tempuri.org/billschema.xsd")]
    [DebuggerStepThrough]
    public class Bill : INotifyPropertyChanged
    {
        private string nameField;
        private DateTime dueDateField;
        private decimal amountField;
        private DateTime addedOnField;
        private string statusField;
        private string idField;
        [NonSerialized]
        private BillStatus billStatusField;


        public Bill()
        {
            
        }

        public Bill(string name, DateTime dueDate, decimal amount, DateTime addedOn, string status, string id)
        {
            this.nameField = name;
            this.dueDateField = dueDate;
            this.amountField = amount;
            this.addedOnField = addedOn;
            this.statusField = status;
            this.billStatusField = BillHelper.Convert(status);
            this.idField = id;
        }
        public Bill(string name, DateTime dueDate, decimal amount, DateTime addedOn, BillStatus status, Guid id)
            : this(name, dueDate, amount, addedOn, status.ToString(), id.ToString())
        {
        }
        public Bill(string name, DateTime dueDate, decimal amount, DateTime addedOn, string status, Guid id)
            : this(name, dueDate, amount, addedOn, status, id.ToString())
        {
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
                        this.OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "Name"));
            }
        }

        public DateTime DueDate
        {
            get
            {
                return this.dueDateField;
            }
            set
            {
                this.dueDateField = value;
                        this.OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "DueDate"));
            }
        }

        public decimal Amount
        {
            get
            {
                return this.amountField;
            }
            set
            {
                this.amountField = value;
                OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "Amount"));
            }
        }

        public DateTime AddedOn
        {
            get
            {
                return this.addedOnField;
            }
            set
            {
                this.addedOnField = value;
                OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "AddedOn"));
            }
        }

        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.billStatusField = BillHelper.Convert(value);
                this.statusField = value;
                OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "Status"));
            }
        }

        public BillStatus BillStatus
        {
            get
            {
                return this.billStatusField;
            }
            set
            {
                this.statusField = value.ToString();
                this.billStatusField = value;
                OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "Status"));
                OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "BillStatus"));
            }
        }

        [XmlAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
                    OnPropertyChanged(new BillPropertyChangeEventArgs(idField, "ID"));
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // billStatusField is not serialized, so it is rebuilt from the restored Status text.
            this.billStatusField = BillHelper.Convert(this.statusField);
        }

        public override string ToString()
        {
            return "Name=" + nameField + "\n"
                    + "DueDate=" + dueDateField + "\n"
                    + "Amount=" + amountField + "\n"
                    + "AddedOn=" + addedOnField + "\n"
                    + "Status=" + statusField + "\n"
                    + "ID=" + idField + "\n";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(BillPropertyChangeEventArgs args)
        {
            var changed = this.PropertyChanged;
            if (changed != null)
            {
                changed(this, args);
            }
        }
    }
}
