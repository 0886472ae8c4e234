/*
 * Answers product-code lookups from several sources. getOldCode fetches an old-code record as JSON
 * from a remote web service. getReString and getReVoiceString read special reply rows from the
 * speinfo table through LINQ to SQL, either to override the reply text or to switch to voice mode.
 * getClassString runs a stored procedure that classifies a queried code. guize derives five check
 * digits from a 15-character code, and bltrue compares that result with the first 20 characters of
 * its input. Most methods catch their exceptions and log them through WriteTxt into App_Data, so
 * callers get default or partly filled results rather than errors.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Web.SessionState;
using System.Configuration;
using System.Runtime.Serialization.Json;

namespace QueryCilent
{
    public class SelritorIntercept
    {
        /// <summary>
        /// Read once in the static initializer, the first time the class is used; if the named
        /// connection string is absent, the indexer yields null and the type fails to initialize.
        /// </summary>
        public static string myConn = System.Configuration.ConfigurationManager.ConnectionStrings["PhoneQueryConnectionString"].ConnectionString;
        /// <summary>
        /// 通过JSON获取老码信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static fwOldCode getOldCode(string table, string code)
        {
            // Created before the try, so a failed call still returns a non-null object whose
            // fields are all null.
            fwOldCode fo = new fwOldCode();
            JObject jObject = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    string serviceUrl = "http://www.oldcode-service.example/wlzs/wlser/Service.asmx/getOldDate?table=" + table + "&code=" + code;
                    string result = client.DownloadString(serviceUrl);

                    // Keeps only the text between the first '[' and the next ']'; for example
                    // ...[{"code":"A1"}]... yields {"code":"A1"}, while a reply with no '[' throws
                    // IndexOutOfRange and is logged.
                    string jsonStr = result.Split('[')[1].Split(']')[0];
                    // Deserializing to dynamic gives a JObject, so each g.x below converts its
                    // token to string, and a key missing from the JSON leaves that field null.
                    var g = JsonConvert.DeserializeObject<dynamic>(jsonStr);

                    fo.code = g.code;
                    fo.comp = g.comp;
                    fo.product = g.product;
                    fo.pcode = g.pcode;
                    fo.snum = g.snum;
                    fo.sdate = g.sdate;
                }
            }

            catch (Exception ex)
            {
                SelritorIntercept.WriteTxt("SelritorIntercept:getReString:" + ex.Message);
                SelritorIntercept.WriteTxt("SelritorIntercept:getReString:" + ex.StackTrace);
            }
            finally
            {
            }
            return fo;
        }
        /// <summary>
        /// 根据pid 判断是否有新人返回
        /// </summary>
        /// <param name="oldretString"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static string getReString(string oldretString, string keyName, int pid)
        {
            try
            {
                // A pid lookup takes precedence over the keyName match: if the first row with this
                // pid has type 0, its ceptcontext is the whole reply, whatever keyName is.
                DataContext db = new DataContext(myConn);
                Table<speinfo> speTable = db.GetTable<speinfo>();
                speinfo msSpeInfo = speTable.Where(q => q.pid == pid).FirstOrDefault();
                // Type 1 rows are voice-mode rows handled by getReVoiceString; a type 1 row, a row
                // of any other type, or no row at all falls through to the name match below.
                if (msSpeInfo != null && msSpeInfo.type == 0)
                {
                    oldretString = msSpeInfo.ceptcontext;
                    return oldretString;
                }

                //返回文件数据
                // This loop reads the entire speinfo table into memory. Because the last matching
                // row wins, when ceptname values repeat, the later row in enumeration order
                // decides the reply. If nothing matches, the caller's oldretString comes back
                // unchanged.
                foreach (var c in speTable)
                {
                    if (keyName == c.ceptname)
                    {
                        oldretString = c.ceptcontext;
                    }
                }
                return oldretString;
            }
            catch (Exception ex)
            {
                WriteTxt("SelritorIntercept:getReString:" + ex.Message);
                WriteTxt("SelritorIntercept:getReString:" + ex.StackTrace);
            }
            finally
            {
            }
            // Reached only after an exception, and returns whatever oldretString held at that
            // moment, which is the caller's value unless the loop had already matched a name.
            return oldretString;

        }
        /// <summary>
        /// 根据pid 判断是否为语音模式
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static VoliceResult getReVoiceString(int pid)
        {
            // These defaults are what comes back when no row exists for the pid, when its type is
            // not 1, or when the query fails.
            VoliceResult jt = new VoliceResult();
            jt.bl = false;
            jt.pid = 0;
            try
            {
                DataContext db = new DataContext(myConn);
                Table<speinfo> speTable = db.GetTable<speinfo>();
                speinfo msSpeInfo = speTable.Where(q => q.pid == pid).FirstOrDefault();
                if (msSpeInfo != null && msSpeInfo.type == 1)
                {
                    jt.bl = true;
                    // For ceptcontext "voice:25", pid becomes 25; only the segment after the first
                    // colon is used, so "a:7:9" gives 7. A non-numeric segment or a null
                    // ceptcontext throws into the catch, which returns bl already true with pid 0.
                    if (msSpeInfo.ceptcontext.Contains(":"))
                    {
                        jt.pid = int.Parse(msSpeInfo.ceptcontext.Split(':')[1]);
                    }
                }

                return jt;
            }
            catch (Exception ex)
            {
                WriteTxt("SelritorIntercept:getReVoiceString:" + ex.Message);
                WriteTxt("SelritorIntercept:getReVoiceString:" + ex.StackTrace);
            }
            return jt;


        }
        /// <summary>
        /// 通过存储过程获取返回文本数据
        /// </summary>
        /// <param name="selnum"></param>
        /// <param name="code"></param>
        /// <param name="openid"></param>
        /// <param name="location"></param>
        /// <param name="jt"></param>
        /// <returns></returns>
        public static JsonTest getClassString(string selnum, string code, string openid, string location, JsonTest jt)
        {
            // Closed in finally on every path; Close on a connection that never opened does
            // nothing, so a failed Open is only logged.
            SqlConnection conn = new SqlConnection(myConn);
            try
            {
                conn.Open();
                // Collapses the code into two groups: "0" stays "0", while each of "1" to "9" and
                // "j" becomes "1". Any other value, such as "10", passes through unchanged, and
                // null is sent as an empty string by the bindings below.
                if (selnum == "0")
                {
                    selnum = "0";
                }
                else if (selnum == "1" || selnum == "2" || selnum == "3" || selnum == "4" || selnum == "5" || selnum == "6" || selnum == "7" || selnum == "8" || selnum == "9" || selnum == "j")
                {
                    selnum = "1";
                }

                // The four values go in as named parameters, and AddWithValue types each one from
                // the C# string it is given.
                string sql_update = "exec QuavevanQuerylog.dbo.Proc_selQueryCode @selnum,@code,@openid,@location";
                SqlDataAdapter da = new SqlDataAdapter(sql_update, conn);
                da.SelectCommand.Parameters.AddWithValue("@selnum", selnum ?? "");
                da.SelectCommand.Parameters.AddWithValue("@code", code ?? "");
                da.SelectCommand.Parameters.AddWithValue("@openid", openid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@location", location ?? "");
                DataSet ds = new DataSet();
                da.Fill(ds, "product");
                // Only the first column of the first row is read. "0" and "1" each set a fixed id
                // and result; any other value, or an empty result, leaves jt exactly as the caller
                // passed it, and jt is changed in place as well as returned.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    string isQuality = ds.Tables[0].Rows[0][0].ToString();
                    if (isQuality == "0")
                    {
                        jt.id = "0";
                        jt.result = "Quality Goods";
                    }
                    else if (isQuality == "1")
                    {
                        jt.id = "1";
                        jt.result = "Take Care";
                    }
                }

            }
            catch (Exception ex)
            {
                SelritorIntercept.WriteTxt("SelritorIntercept:getReVoiceString:" + ex.Message);
                SelritorIntercept.WriteTxt("SelritorIntercept:getReVoiceString:" + ex.StackTrace);
            }
            finally
            {
                conn.Close();
            }
            return jt;
        }
        /// <summary>
        /// 判断查询编码是否正确
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool bltrue(string str)
        {

            // str must hold at least 20 characters, or Substring throws and the exception leaves
            // this method uncaught; characters after the twentieth are ignored.
            bool keycode = false;
            if (guize(str.Substring(0, 15)) == str.Substring(0, 20))
            {
                keycode = true;
            }
            else
            {
                keycode = false;
            }
            return keycode;

        }
        /// <summary>
        /// 根据编码前15位生成校验位
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string guize(string str)
        {
            // Only the 1-based positions 1, 3, 5, 9 and 11 feed the check. Each gives one digit,
            // (baseNum - digit) % 10, which stays between 0 and 9 because every baseNum is at
            // least 11.
            int[] positions = new int[] { 1, 3, 5, 9, 11 };
            string check = "";
            for (int i = 0; i < positions.Length; i++)
            {
                int baseNum = 0;
                if (positions[i] == 1)
                {
                    baseNum = 11;
                }
                if (positions[i] == 3)
                {
                    baseNum = 12;
                }
                if (positions[i] == 5)
                {
                    baseNum = 13;
                }
                if (positions[i] == 9)
                {
                    baseNum = 16;
                }
                if (positions[i] == 11)
                {
                    baseNum = 15;
                }
                // Traced for "123456789012345": the digits 1, 3, 5, 9 and 1 give 0, 9, 8, 7 and 4,
                // so the method returns "12345678901234509874", the input plus five characters. A
                // non-digit at a used position makes int.Parse throw.
                check += ((baseNum - int.Parse(str.Substring(positions[i] - 1, 1))) % 10).ToString();
            }
            return str + check;
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool WriteTxt(string str)
        {
            try
            {
                // The log is kept in App_Data, which the site does not serve. HttpContext.Current is null
                // outside a request thread, and the resulting exception is swallowed, so the method returns false.
                FileStream fs = new FileStream(HttpContext.Current.Server.MapPath("~/App_Data/log.txt"), FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                // Each entry starts with DateTime.Now, formatted in the server's current culture,
                // and a colon.
                sw.WriteLine(DateTime.Now + ":" + str);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                // Returning false instead of throwing lets the catch blocks of the other methods
                // log without raising a second exception.
                return false;
            }
            return true;
        }
        /// <summary>
        /// 写入指定文件
        /// </summary>
        /// <param name="str"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool WriteTxt(string str, string file)
        {
            try
            {
                // file is added to the App_Data path as it is.
                FileStream fs = new FileStream(HttpContext.Current.Server.MapPath("~/App_Data/" + file), FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                // Entries use the same timestamp format as the single-argument overload.
                sw.WriteLine(DateTime.Now + ":" + str);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 判断文件中是否存在该行
        /// </summary>
        /// <param name="checkstr"></param>
        /// <returns></returns>
        public static bool ReadTxt(string checkstr)
        {
            bool found = false;
            try
            {
                // Unlike the log, this path resolves from the site root. The file is decoded with
                // Encoding.Default, the system ANSI code page, so non-ASCII lines only match if
                // the file was saved in that encoding.
                FileStream fs = new FileStream(HttpContext.Current.Server.MapPath("/hero.txt"), FileMode.Open);
                StreamReader sr = new StreamReader(fs, Encoding.Default);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Exact, case-sensitive comparison with no trimming, and the loop stops at the
                    // first match; a missing file is logged and returns false.
                    if (line == checkstr)
                    {
                        found = true;
                        break;
                    }
                }
                sr.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                SelritorIntercept.WriteTxt("SelritorIntercept:ReadTxt:" + ex.Message);
                SelritorIntercept.WriteTxt("SelritorIntercept:ReadTxt:" + ex.StackTrace);
            }
            return found;
        }
        /// <summary>
        /// 随机获取防伪标数字颜色码值子方法
        /// </summary>
        /// <param name="code"></param>
        /// <param name="c_code"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string colorStr(string code, string c_code, int num)
        {
            // The four entries are picked by a digit d from c_code as al[d - 1], so only digits 1
            // to 4 are valid; 0 or 5 to 9 throw, the error is logged, and the method returns "".
            ArrayList al = new ArrayList();
            al.Add("红");
            al.Add("绿");
            al.Add("蓝");
            al.Add("灰");
            string outcode = "";
            int[] incode = new int[2];

            try
            {
                if (num == 1)
                {
                    incode = getRand(code, incode);
                    // c_code holds one color digit every three characters, so code position k
                    // reads c_code[k * 3]; for incode[0] = 2 that is c_code[6] and code[2],
                    // reported as position 3.
                    var scode = c_code.Substring(incode[0] * 3, 1);
                    outcode = "你所查询的是第" + (incode[0] + 1) + "位数字" + code.Substring(incode[0], 1) + "的颜色是" + al[int.Parse(scode) - 1] + "色 ";
                }
                else if (num == 2)
                {
                    incode = getRand(code, incode);
                    var scode = c_code.Substring(incode[0] * 3, 1);
                    var scode2 = c_code.Substring(incode[1] * 3, 1);
                    outcode = "你所查询的是第" + (incode[0] + 1) + "位数字" + code.Substring(incode[0], 1) + "的颜色是" + al[int.Parse(scode) - 1] + "色 , 第" + (incode[1] + 1) + "位数字" + code.Substring(incode[1], 1) + "的颜色是" + al[int.Parse(scode2) - 1] + "色.";
                }
                else
                {
                    incode = getRand(code, incode);
                    var scode = c_code.Substring(incode[0] * 3, 1);
                    outcode = "你所查询的是第" + (incode[0] + 1) + "位数字" + code.Substring(incode[0], 1) + "的颜色是" + al[int.Parse(scode) - 1] + "色 ";
                }

            }
            catch (Exception ex)
            {
                SelritorIntercept.WriteTxt("SelritorIntercept:ReadTxt:" + ex.Message);
                SelritorIntercept.WriteTxt("SelritorIntercept:ReadTxt:" + ex.StackTrace);
            }
            return outcode;
        }

        /// <summary>
        /// 随机获取防伪标数字颜色码值
        /// </summary>
        /// <param name="code"></param>
        /// <param name="incode"></param>
        /// <returns></returns>
        private static int[] getRand(string code, int[] incode)
        {
            // Next excludes its upper bound, so the first index falls in 0 to 5. The second falls
            // in 7 to code.Length - 2, which is 7 for an 8-character code; a shorter code makes
            // Next throw.
            Random r = new Random();
            int i = r.Next(0, 6);
            incode[0] = i;
            Random r2 = new Random();
            int j = r2.Next(7, code.Length - 1);
            // The caller's array is filled in place and the same instance is returned.
            incode[1] = j;
            return incode;
        }
    }
    /// <summary>
    /// Simple holder for a single number.
    /// </summary>
    public class result
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        private int _num;

        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
    }
    /// <summary>
    /// Filled by getReVoiceString: bl marks voice mode, and pid carries the number parsed after the
    /// colon in ceptcontext.
    /// </summary>
    public class VoliceResult
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        private bool _bl;
        private int _pid;

        public bool bl
        {
            get { return _bl; }
            set { _bl = value; }
        }
        /// <summary>
        /// 返回编码
        /// </summary>
        public int pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
    }

    /// <summary>
    /// //权限控制类，防伪标取值
    /// </summary>
    [Table(Name = "fwm")]
    public class fwm
    {
        /// <summary>
        /// 权限ID
        /// </summary>
        private int _id;
        /// <summary>
        /// 防伪标
        /// </summary>
        private string _code;
        /// <summary>
        /// 其他备注
        /// </summary>
        private string _qita;

        /// <summary>
        /// LINQ to SQL maps each property to the column named in its attribute.
        /// </summary>
        [Column(Name = "id")]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        [Column(Name = "code")]
        public string code
        {
            get { return _code; }
            set { _code = value; }
        }
        [Column(Name = "qita")]
        public string qita
        {
            get { return _qita; }
            set { _qita = value; }
        }
    }
    /// <summary>
    /// //特殊编码业务类，用于交换编码取信息用
    /// </summary>
    [Table(Name = "speinfo")]
    public class speinfo
    {
        /// <summary>
        /// 特殊编码ID
        /// </summary>
        private int _pid;
        /// <summary>
        /// Drives both lookups: 0 marks a fixed text reply in getReString, 1 marks voice mode in
        /// getReVoiceString, and any other value only takes part in the ceptname match.
        /// </summary>
        private int _type;
        /// <summary>
        /// 特殊名称
        /// </summary>
        private string _ceptname;
        /// <summary>
        /// 特殊返回值
        /// </summary>
        private string _ceptcontext;
        /// <summary>
        /// 创建时间
        /// </summary>
        private DateTime _creatdate;
        /// <summary>
        /// 更新时间
        /// </summary>
        private DateTime _updatedate;
        /// <summary>
        /// 系统级别/是否锁定
        /// </summary>
        private bool _islock;

        /// <summary>
        /// Both lookups use FirstOrDefault on this value, so when several rows share a pid only one
        /// of them is used.
        /// </summary>
        [Column(Name = "pid")]
        public int pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
        [Column(Name = "type")]
        public int type
        {
            get { return _type; }
            set { _type = value; }

        }
        /// <summary>
        /// Compared for exact equality with keyName in getReString.
        /// </summary>
        [Column(Name = "ceptname")]
        public string ceptname
        {
            get { return _ceptname; }
            set { _ceptname = value; }
        }

        /// <summary>
        /// Holds either the reply text or, for voice rows, a "prefix:number" pair.
        /// </summary>
        [Column(Name = "ceptcontext")]
        public string ceptcontext
        {
            get { return _ceptcontext; }
            set { _ceptcontext = value; }
        }

        [Column(Name = "creatdate")]
        public DateTime creatdate
        {
            get { return _creatdate; }
            set { _creatdate = value; }
        }

        [Column(Name = "updatedate")]
        public DateTime updatedate
        {
            get { return _updatedate; }
            set { _updatedate = value; }
        }

        [Column(Name = "islock")]
        public bool islock
        {
            get { return _islock; }
            set { _islock = value; }
        }
    }
    /// <summary>
    /// 老码业务类
    /// </summary>
    [Table(Name = "fwOldCode")]
    public class fwOldCode
    {
        /// <summary>
        /// 新码
        /// </summary>
        private string _code;
        /// <summary>
        /// 公司
        /// </summary>
        private string _comp;
        /// <summary>
        /// 产品名
        /// </summary>
        private string _product;
        /// <summary>
        /// 老码
        /// </summary>
        private string _pcode;
        /// <summary>
        /// 生产日期
        /// </summary>
        private string _sdate;
        /// <summary>
        /// 总数
        /// </summary>
        private string _snum;

        /// <summary>
        /// getOldCode fills these properties from JSON keys of the same names rather than by
        /// querying a table.
        /// </summary>
        [Column(Name = "code")]
        public string code
        {
            get { return _code; }
            set { _code = value; }
        }
        [Column(Name = "comp")]
        public string comp
        {
            get { return _comp; }
            set { _comp = value; }
        }
        [Column(Name = "product")]
        public string product
        {
            get { return _product; }
            set { _product = value; }
        }
        [Column(Name = "pcode")]
        public string pcode
        {
            get { return _pcode; }
            set { _pcode = value; }
        }
        [Column(Name = "sdate")]
        public string sdate
        {
            get { return _sdate; }
            set { _sdate = value; }
        }
        [Column(Name = "snum")]
        public string snum
        {
            get { return _snum; }
            set { _snum = value; }
        }
    }

}
