/*
 * Holds plain data records for phone content (apps, videos, books, pictures, device details) and a
 * set of command objects, each stamped with a fixed numeric id in its constructor. The record
 * classes only store values through get/set properties over private fields, with no checks, so
 * unset strings stay null and unset numbers stay 0. Each command exposes its id read-only, so
 * which class is constructed decides the id. Extra request values such as type, path, name or size
 * are ordinary settable properties.
 */
using System;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Drawing;
namespace Communication
{
    /// <summary>
    /// App record with the same six members as appinfodata, except that it carries a place number
    /// where appinfodata carries an icon image.
    /// </summary>
    public class appinfoNamedata
    {
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        /// <summary>
        /// As an int, size holds at most 2,147,483,647. PhoneInfo uses long for its storage
        /// figures.
        /// </summary>
        private int _size;
        public int size
        {
            get { return _size; }
            set { _size = value; }
        }
        private string _packageName;
        public string packageName
        {
            get { return _packageName; }
            set { _packageName = value; }
        }
        /// <summary>
        /// appVersion and appVersionName are stored independently. Nothing keeps the number and the
        /// text in step.
        /// </summary>
        private int _appVersion;
        public int appVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }
        private string _appVersionName;
        public string appVersionName
        {
            get { return _appVersionName; }
            set { _appVersionName = value; }
        }
        /// <summary>
        /// No bounds are applied, so place is whatever the caller assigns, or 0 if never set.
        /// </summary>
        private int _place;

        public int place
        {
            get { return _place; }
            set { _place = value; }
        }
    }
    /// <summary>
    /// Image is IDisposable and this holder never disposes it, so whoever replaces or drops AppIcon
    /// owns the icon's lifetime.
    /// </summary>
    public class appinfodata
    {
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        private int _size;
        public int size
        {
            get { return _size; }
            set { _size = value; }
        }
        /// <summary>
        /// The backing field is spelled in lower case, but the public name packageName matches
        /// appinfoNamedata, so code that reads packageName works with both types.
        /// </summary>
        private string _packagename;
        public string packageName
        {
            get { return _packagename; }
            set { _packagename = value; }
        }
        private int _appVersion;
        public int appVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }
        private string _appversionname;
        public string appVersionName
        {
            get { return _appversionname; }
            set { _appversionname = value; }
        }
        private Image _appicon;

        public Image AppIcon
        {
            get { return _appicon; }
            set { _appicon = value; }
        }
    }
    
    /// <summary>
    /// time is kept as a raw string, so any date or duration format is passed through unchanged and
    /// never parsed.
    /// </summary>
    public class videoinfodata
    {
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        private int _size;
        public int size
        {
            get { return _size; }
            set { _size = value; }
        }
        private string _time;
        public string time
        {
            get { return _time; }
            set { _time = value; }
        }
    }
    /// <summary>
    /// Same four members as videoinfodata, but the types are unrelated, so one cannot be used as
    /// the other without copying the fields.
    /// </summary>
    public class bookinfodata
    {
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        private int _size;
        public int size
        {
            get { return _size; }
            set { _size = value; }
        }
        private string _time;
        public string time
        {
            get { return _time; }
            set { _time = value; }
        }
    }
    /// <summary>
    /// Same shape as bookinfodata and videoinfodata.
    /// </summary>
    public class pictureItemInfo
    {
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        private int _size;
        public int size
        {
            get { return _size; }
            set { _size = value; }
        }
        private string _time;

        public string time
        {
            get { return _time; }
            set { _time = value; }
        }
}
    /// <summary>
    /// Unlike the other records, this one uses public fields with no property wrappers, so every
    /// value can be read or overwritten directly.
    /// </summary>
    public class PhoneInfo
    {
        public string Brand;
        public string manifacture;
        public string Version;
        public string IMEI;
        public string IMSI;
        /// <summary>
        /// The storage figures are long, so a value such as 68,719,476,736 fits here but would
        /// overflow an int. Nothing checks that a use_ value stays within its matching total.
        /// </summary>
        public long use_rom;
        public long rom;
        public long use_sd_rom;
        public long sd_rom;
        public int total_txt_num;
        public int total_video_num;
        public int total_photo_num;
        public int user_app_num;
        public int system_app_num;
        public long txt_size;
        public long img_size;
        public long video_size;
        public long music_size;
        public int appVersion;
        public string appVersionName;
        public string sdPath;
        public long ram;
        public string wifiAddress;
        public string resolution;
    }
    /// <summary>
    /// Carries nothing but its id. 0x010000 is 65536.
    /// </summary>
    class CmdGetPhoneInfo 
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        public CmdGetPhoneInfo() 
        {
            // The constructor is the only place _id is written, and the id property has no setter.
            _id = 0x010000;
        }
    }
    /// <summary>
    /// type is never set by the constructor, so a request built without assigning it carries 0.
    /// </summary>
    class CmdGetAppInfo 
    {
        private int _id ;
        private int _type;
        public int id
        {
            get { return _id; }
        }
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        public CmdGetAppInfo() {
            // Shares the 0x02 high part with CmdGetAppInfoICon (0x020001), and the low part tells
            // the two apart. For example, 0x020001 is 131073.
            _id = 0x020000;
        }
    }
    class CmdGetAppInfoICon
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        /// <summary>
        /// The public name keeps this spelling, so callers must use appPackegeName exactly as
        /// written.
        /// </summary>
        private string _appPackegeName;

        public string appPackegeName
        {
            get { return _appPackegeName; }
            set { _appPackegeName = value; }
        }
        public CmdGetAppInfoICon()
        {
            _id = 0x020001;
        }
    }
    class CmdGetVideoListInfo
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        public CmdGetVideoListInfo()
        {
            _id = 0x030000;
        }
    }
    /// <summary>
    /// size is a string here, while videoinfodata.size is an int, so callers convert between the
    /// two forms themselves.
    /// </summary>
    class CmdAddVideo 
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private string _name;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _size;
        public string size
        {
            get { return _size; }
            set { _size = value; }
        }
        public CmdAddVideo()
        {
            _id = 0x030001;
        }
    }
    /// <summary>
    /// If path is never assigned, the command carries null.
    /// </summary>
    class CmdDelVideo 
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        public CmdDelVideo()
        {
            _id = 0x030002;
        }
    }

    /// <summary>
    /// The book commands use 0x040000, 0x040001 and 0x040002. Each value is fixed by its class's
    /// constructor.
    /// </summary>
    class CmdGetbookList
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        public CmdGetbookList()
        {
            _id = 0x040000;
        }
    }
    class CmdAddNewBook
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private string _name;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _size;
        public string size
        {
            get { return _size; }
            set { _size = value; }
        }
        public CmdAddNewBook()
        {
            _id = 0x040001;
        }
    }
    class CmdDelBook
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        public CmdDelBook()
        {
            _id = 0x040002;
        }
    }
    /// <summary>
    /// type defaults to 0 when the caller leaves it unset.
    /// </summary>
    class CmdGetPicNameList
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private int _type;
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        public CmdGetPicNameList()
        {
            _id = 0x050000;
        }
    }
    /// <summary>
    /// Its id is 0x050002, while CmdGetPicImg, declared later, is 0x050001. Within the 0x05 group
    /// the ids do not follow declaration order, so look them up by value.
    /// </summary>
    class CmdAddNewPic 
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private int _type;
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _size;

        public string size
        {
            get { return _size; }
            set { _size = value; }
        }
        public CmdAddNewPic()
        {
            _id = 0x050002;
        }
    }
    class CmdDelPic
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        public CmdDelPic()
        {
            _id = 0x050003;
        }
    }
    /// <summary>
    /// The only picture command that takes both a type and a path. Either one left unset stays 0 or
    /// null.
    /// </summary>
    class CmdGetPicImg
    {
        private int _id;
        public int id
        {
            get { return _id; }
        }
        private int _type;
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }
        public CmdGetPicImg()
        {
            _id = 0x050001;
        }
    }

    /// <summary>
    /// Its id, 0x080000, is the only one in the 0x08 range. type defaults to 0 like the other
    /// commands with a type.
    /// </summary>
    class CmdGetContactList
    {
        private int _id;
        private int _type;

        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        public int id
        {
            get { return _id; }
        }
        public CmdGetContactList()
        {
            _id = 0x080000;
        }
    }
}
