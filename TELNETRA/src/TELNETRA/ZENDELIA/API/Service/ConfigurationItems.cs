/*
 * Holds the application's settings: the parts of a database connection string, the cloud server
 * location and password, a polling interval and notification choices. ReadObject loads a saved
 * copy from the config file beside the executable, or returns null when there is none or it cannot
 * be read, and WriteObject saves one. Setters for the server, polling and daily-notification
 * values call the matching change handler when one is set, so a listener hears of every
 * assignment. Calls to the cloud service go through a CloudServiceCalls whose ServerLocation this
 * class keeps matched to its own.
 */
using TELNETRA.ZENDELIA.API.Service;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;

namespace TELNETRA.ZENDELIA.API.Service
{
    /// <summary>
    /// Saved settings written with DataContractSerializer. Only DataMember properties are stored,
    /// and deserialization skips the constructor. On an object from ReadObject the handlers are
    /// unset, and mDefaultLocation and mTelnetraHostCalls are assigned explicitly.
    /// </summary>
    [DataContract()]
    public class ConfigurationItems
    {
        #region Members
        /// <summary>
        /// Not a data member, so it is never saved; the constructor and ReadObject each create one,
        /// and the ServerLocation setter keeps its address current.
        /// </summary>
        private CloudServiceCalls mTelnetraHostCalls;

        //Server Change Events
        [IgnoreDataMember]
        public ChangedPollingTimeHandler ChangedPollingTime { get; set; }
        /// <summary>
        /// Called with no arguments after ServerLocation or ServerPassword is assigned;
        /// ChangedProjectNotification instead receives the NotifyDaily and NotifyDailyTime values.
        /// </summary>
        [IgnoreDataMember]
        public ChangedServerInfoHandler ChangedServerInfo { get; set; }
        [IgnoreDataMember]
        public ChangedProjectNotificationsHandler ChangedProjectNotification { get; set; }

        //Server Variables
        private string mDataSource;
        /// <summary>
        /// These and the fields around them make up the connection string built by
        /// ConnectToDatabase.
        /// </summary>
        private string mInitialCatalog;
        private bool mIntegratedSecurity;
        private int mConnectTimeout;
        private bool mEncrypt;
        private bool mTrustServerCertificate;

        //Server Information
        private string mServerLocation;
        private string mServerPassword;
        private int mPollingTime;
        /// <summary>
        /// Path of the settings file; it is not saved, so ReadObject sets it again after reading.
        /// </summary>
        private string mDefaultLocation;

        //User Notifications 
        private bool mAutoUpdate;
        private bool mAllProjectChangesNotification;
        private bool mPersonalProjectChangesNotification;

        //Daily 
        private bool mNotifyDaily;
        private DateTime mNotifyDailyTime;
        private int mDueDate;
        #endregion 
        
        #region Constructor
        /// <summary>
        /// Sets the defaults a new object starts with; values from a saved file replace them only
        /// on the object that ReadObject returns.
        /// </summary>
        public ConfigurationItems()
        {
            mTelnetraHostCalls = new CloudServiceCalls();
            mServerPassword = "";

            //Time loop for auto update notifications
            mPollingTime = 10;
            mDefaultLocation = SettingsPath();

            //User Notification Defaults 
            mAutoUpdate = true;
            mAllProjectChangesNotification = true;
            mPersonalProjectChangesNotification = false;

            //User Daily Notification Defaults
            mNotifyDaily = true;
            // Only the time of day is chosen here, 5:00 local.
            mNotifyDailyTime = new DateTime(1, 1, 1, 5, 0, 0, DateTimeKind.Local);
            mDueDate = 1;

            //Connection Information
            mDataSource = "dbhost.example";
            mInitialCatalog = "TELNETRA.Common.Database";
            mIntegratedSecurity = true;
            mConnectTimeout = 15;
            mEncrypt = false;
            mTrustServerCertificate = false;

        }
        #endregion
        
        public bool QueryTELNETRAFile()
        {
            bool ret = false;

            object result = mTelnetraHostCalls.QueryDatabase(@"Select ");

            return ret;
        }

        #region Database Connection 
        /// <summary>
        /// Bools concatenate as True or False, so the defaults give "Integrated
        /// Security=True;Connect Timeout=15;Encrypt=False;TrustServerCertificate=False". The
        /// password is passed as a separate argument, not inside the string.
        /// </summary>
        public bool ConnectToDatabase()
        {
            string connectionString = "Data Source=" + mDataSource + ";" +
                                   "Initial Catalog=" + mInitialCatalog + ";" +
                                   "Integrated Security=" + mIntegratedSecurity + ";" +
                                   "Connect Timeout=" + mConnectTimeout + ";" +
                                   "Encrypt=" + mEncrypt + ";" +
                                   "TrustServerCertificate=" + mTrustServerCertificate;

            return mTelnetraHostCalls.ConnectToDatabase(connectionString, mServerPassword);
        }
        #endregion
        
        #region WriteRead Object
        /// <summary>
        /// The settings file: config\TELNETRA.config in the executable's folder.
        /// </summary>
        private static string SettingsPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "config", "TELNETRA.config");
        }

        /// <summary>
        /// Writes the instance passed in, which need not be this one, to this object's
        /// mDefaultLocation. CreateDirectory adds the config folder when it is absent and does
        /// nothing when it exists.
        /// </summary>
        public void WriteObject(ConfigurationItems configItems)
        {
            //If configFile already exists; delete and copy/paste passed in configFile
            if (File.Exists(mDefaultLocation))
            {
                File.Delete(mDefaultLocation);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(mDefaultLocation));
            FileStream fs = new FileStream(mDefaultLocation, FileMode.Create);
            DataContractSerializer ser = new DataContractSerializer(typeof(ConfigurationItems));
            ser.WriteObject(fs, configItems);
            fs.Close();
        }

        /// <summary>
        /// A missing file gives null, and so does any failure while reading, such as a malformed
        /// file, because the exception is swallowed; callers must handle null.
        /// </summary>
        public ConfigurationItems ReadObject()
        {
            ConfigurationItems scanSettings;
            try
            {
                if (File.Exists(mDefaultLocation))
                {
                    FileStream fs = new FileStream(mDefaultLocation, FileMode.Open);
                    DataContractSerializer ser = new DataContractSerializer(typeof(ConfigurationItems));
                    scanSettings = ser.ReadObject(fs) as ConfigurationItems;
                    scanSettings.mDefaultLocation = SettingsPath();
                    // The new client takes the server address just restored from the file.
                    scanSettings.mTelnetraHostCalls = new CloudServiceCalls { ServerLocation = scanSettings.mServerLocation };
                    fs.Close();

                    return scanSettings;
                }
            }
            catch
            {

            }
            return null;
        }
        #endregion

        #region Getters/Setters
        [DataMember()]
        public int DueDate
        {
            get
            {
                return mDueDate;
            }
            set
            {
                mDueDate = value;
            }
        }

        [DataMember()]
        public DateTime NotifyDailyTime
        {
            get
            {
                return mNotifyDailyTime;
            }
            // Raises ChangedProjectNotification with both daily values on every assignment, even
            // when the value is unchanged.
            set
            {
                mNotifyDailyTime = value;

                if (ChangedProjectNotification != null)
                {
                    ChangedProjectNotification(mNotifyDaily, mNotifyDailyTime);
                }
            }
        }

        [DataMember()]
        public bool NotifyDaily
        {
            get
            {
                return mNotifyDaily;
            }
            set
            {
                mNotifyDaily = value;
                if (ChangedProjectNotification != null)
                {
                    ChangedProjectNotification(mNotifyDaily, mNotifyDailyTime);
                }
            }
        }

        [DataMember()]
        public bool AutoUpdate
        {
            get
            {
                return mAutoUpdate;
            }
            set
            {
                mAutoUpdate = value;
            }
        }

        [DataMember()]
        public bool AllProjectChangesNotification
        {
            get
            {
                return mAllProjectChangesNotification;
            }
            // The two project-change flags are kept opposite: setting this false makes
            // PersonalProjectChangesNotification true, and setting it true makes that flag false.
            set
            {
                mAllProjectChangesNotification = value;
                if (value)
                {
                    mPersonalProjectChangesNotification = false;
                }
                else
                {
                    mPersonalProjectChangesNotification = true;
                }
            }
        }

        [DataMember()]
        public bool PersonalProjectChangesNotification
        {
            get
            {
                return mPersonalProjectChangesNotification;
            }
            // Applies the same rule from the other side. During ReadObject both setters run, and
            // DataContractSerializer applies members in alphabetical order by default, so the
            // Personal value, set later, decides both.
            set
            {
                mPersonalProjectChangesNotification = value;
                if (value)
                {
                    mAllProjectChangesNotification = false;
                }
                else
                {
                    mAllProjectChangesNotification = true;
                }
            }
        }

        [DataMember()]
        public string DataSource
        {
            get
            {
                return mDataSource;
            }
            set
            {
                if (value != mDataSource)
                {
                    mDataSource = value;
                }
            }
        }

        [DataMember()]
        public string InitialCatalog
        {
            get
            {
                return mInitialCatalog;
            }
            set
            {
                if (value != mInitialCatalog)
                {
                    mInitialCatalog = value;
                }
            }
        }

        [DataMember()]
        public bool IntegratedSecurity
        {
            get
            {
                return mIntegratedSecurity;
            }
            set
            {
                if (value != mIntegratedSecurity)
                {
                    mIntegratedSecurity = value;
                }
            }
        }

        [DataMember()]
        public int ConnectTimeout
        {
            get
            {
                return mConnectTimeout;
            }
            set
            {
                if (value != mConnectTimeout)
                {
                    mConnectTimeout = value;
                }
            }
        }

        [DataMember()]
        public bool Encrypt
        {
            get
            {
                return mEncrypt;
            }
            set
            {
                if (value != mEncrypt)
                {
                    mEncrypt = value;
                }
            }
        }

        [DataMember()]
        public bool TrustServerCertificate
        {
            get
            {
                return mTrustServerCertificate;
            }
            set
            {
                if (value != mTrustServerCertificate)
                {
                    mTrustServerCertificate = value;
                }
            }
        }

        [DataMember()]
        public string ServerLocation
        {
            get
            {
                return mServerLocation;
            }
            // The null check matters because DataContractSerializer calls this setter while
            // reading, before mTelnetraHostCalls exists. No handler is set at that point either,
            // so loading raises no event.
            set
            {
                mServerLocation = value;
                if (mTelnetraHostCalls != null)
                {
                    mTelnetraHostCalls.ServerLocation = value;
                }
                if (ChangedServerInfo != null)
                {
                    ChangedServerInfo();
                }
            }
        }

        [DataMember()]
        public string ServerPassword
        {
            get
            {
                return mServerPassword;
            }
            // Passed to ConnectToDatabase as the password argument; every assignment raises
            // ChangedServerInfo.
            set
            {
                mServerPassword = value;

                if (ChangedServerInfo != null)
                {
                    ChangedServerInfo();
                }
            }
        }

        [DataMember()]
        public int PollingTime
        {
            get
            {
                return mPollingTime;
            }
            // Raises ChangedPollingTime on every assignment, even when the value is unchanged; the
            // constructor default is 10.
            set
            {
                mPollingTime = value;
                if (ChangedPollingTime != null)
                {
                    ChangedPollingTime();
                }
            }
        }
        #endregion

    }
}
