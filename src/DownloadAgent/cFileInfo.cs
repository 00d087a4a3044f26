using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CYVETO.DownloadAgent
{
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class cFileInfo : ISerializable
    {
        // Private fields  
        private Byte[] buffer;
        private DateTime lastWriteTime;
        private String hashVerze;
        private int lastWriteTime_year;
        private int lastWriteTime_month;
        private int lastWriteTime_day;
        private int lastWriteTime_hour;
        private int lastWriteTime_minute;
        private int lastWriteTime_second;
        private int lastWriteTime_millisecond;

        public cFileInfo() {/* needs to be present */}

        // Serialization function.  
        public cFileInfo(SerializationInfo info, StreamingContext context)
        {
            // bezpecne nacteni
            if (existujeVlastnost(info, "buffer"))
            {
                this.buffer = (Byte[])info.GetValue("buffer", typeof(byte[]));
            }

            if (existujeVlastnost(info, "lastWriteTime_year"))
            {
                int lastWriteTime_year = info.GetInt32("lastWriteTime_year");
                int lastWriteTime_month = info.GetInt32("lastWriteTime_month");
                int lastWriteTime_day = info.GetInt32("lastWriteTime_day");
                int lastWriteTime_hour = info.GetInt32("lastWriteTime_hour");
                int lastWriteTime_minute = info.GetInt32("lastWriteTime_minute");
                int lastWriteTime_second = info.GetInt32("lastWriteTime_second");
                int lastWriteTime_millisecond = info.GetInt32("lastWriteTime_millisecond");

                this.lastWriteTime = new DateTime(lastWriteTime_year, lastWriteTime_month, lastWriteTime_day, lastWriteTime_hour, lastWriteTime_minute, lastWriteTime_second, lastWriteTime_millisecond);
            }

            if (existujeVlastnost(info, "lastWriteTime"))
            {
                this.lastWriteTime = info.GetDateTime("lastWriteTime");
            }

            if (existujeVlastnost(info, "hashVerze"))
            {
                this.hashVerze = info.GetString("hashVerze");
            }
        }

        private bool existujeVlastnost(SerializationInfo info, String propertyName)
        {
            bool vysledek = true;

            try
            {
                info.GetValue(propertyName, typeof(Object));
                // pokud jsme tady, tak to existuje,=> parametr
                vysledek = true;
            }
            catch
            {
                vysledek = false;
            }

            return vysledek;
        }

        //  Serialization function.  
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

            info.AddValue("buffer", buffer);
            info.AddValue("hashVerze", hashVerze);
            
            info.AddValue("lastWriteTime_year", lastWriteTime.Year);
            info.AddValue("lastWriteTime_month", lastWriteTime.Month);
            info.AddValue("lastWriteTime_day", lastWriteTime.Day);
            info.AddValue("lastWriteTime_hour", lastWriteTime.Hour);
            info.AddValue("lastWriteTime_minute", lastWriteTime.Minute);
            info.AddValue("lastWriteTime_second", lastWriteTime.Second);
            info.AddValue("lastWriteTime_millisecond", lastWriteTime.Millisecond);
        }

        #region getters
        public Byte[] Buffer
        {
            get { return this.buffer; }
            set { this.buffer = value; }
        }

        public DateTime LastWriteTime
        {
            get { return this.lastWriteTime; }
            set { this.lastWriteTime = value; }
        }

        public String HashVerze
        {
            get { return this.hashVerze; }
            set { this.hashVerze = value; }
        }

        public int LastWriteTime_year
        {
            get { return this.lastWriteTime_year; }
            set { this.lastWriteTime_year = value; }
        }

        public int LastWriteTime_month
        {
            get { return this.lastWriteTime_month; }
            set { this.lastWriteTime_month = value; }
        }

        public int LastWriteTime_day
        {
            get { return this.lastWriteTime_day; }
            set { this.lastWriteTime_day = value; }
        }

        public int LastWriteTime_hour
        {
            get { return this.lastWriteTime_hour; }
            set { this.lastWriteTime_hour = value; }
        }

        public int LastWriteTime_minute
        {
            get { return this.lastWriteTime_minute; }
            set { this.lastWriteTime_minute = value; }
        }

        public int LastWriteTime_second
        {
            get { return this.lastWriteTime_second; }
            set { this.lastWriteTime_second = value; }
        }

        public int LastWriteTime_millisecond
        {
            get { return this.lastWriteTime_millisecond; }
            set { this.lastWriteTime_millisecond = value; }
        }

        #endregion
    }
}
