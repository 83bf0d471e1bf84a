/*
 * Wraps the application's HTTP calls to its account, payment, sync, backup, recycle-bin,
 * knowledge-library and classroom services; most methods build a request dictionary, send it
 * through a new NetworkHelp and parse the JSON reply. The constructor picks debug or release base
 * addresses once from the server mode, and most request URLs are one of those bases plus a fixed
 * path. Many calls read the session from the singleton User.Instance and write a refreshed token,
 * VIP state or points back into it, so login has to run before the data calls. Payment calls also
 * read static values that InitData must set first. Errors follow a shared rule: an exception whose
 * message is exactly "500" becomes state "500" with a null result, while other failures are logged
 * and then either rethrown or swallowed, depending on the method.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using MM.Constant;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// Holds only the base addresses chosen at construction. Request methods create their network
    /// helper per call, so an instance keeps no connection or response state between calls and can
    /// be reused. Session data lives in User.Instance and in the static properties below, not in
    /// the instance.
    /// </summary>
    public class ServerHelp
    {
        #region 字段属性
        /// <summary>
        /// Each release/debug pair below is read from configuration when the instance is created.
        /// The constructor copies one member of each pair into the unprefixed base fields, and only
        /// those base fields are used by the request methods.
        /// </summary>
        private readonly string _releaseUrlStr = ConfigHelper.GetSetting("ServerUrl", "https://cloud.app.example/mindMaker");
        private readonly string _releasePayUrlStr = ConfigHelper.GetSetting("PayUrl", "https://pay.app.example");
        private readonly string _debugUrlStr = ConfigHelper.GetSetting("ServerUrl", "https://cloud-test.app.example/mindMaker");
        private readonly string _debugPayUrlStr = ConfigHelper.GetSetting("PayUrl", "https://testpay.app.example");
        private readonly string _debugLyPayUrlStr = ConfigHelper.GetSetting("LyPayUrl", "https://testpay.app.example/appPay/api/lenovo/order/trade");
        private readonly string _releaseLyPayUrlStr = ConfigHelper.GetSetting("LyPayUrl", "https://pay.app.example/appPay/api/lenovo/order/trade");
        /// <summary>
        /// Base addresses the requests actually use: the service base, the payment base, the trade
        /// endpoint for GetLYPayQrCode, and the knowledge-library base, which falls back to the
        /// service base when no KnowledgeUrl setting exists. All of them are fixed once the
        /// constructor returns.
        /// </summary>
        private readonly string _baseUrlStr;
        private readonly string _payBaseUrlStr;
        private readonly string _payLyUrlStr;
        private readonly string _baseKnowledgeUrlStr;




        /// <summary>
        /// Static, so these are shared across every ServerHelp instance and must be filled by
        /// InitData before any payment call. PaySuffix is appended to product names, and
        /// FirstInstallTime and UpdateTime are joined with a hyphen into the payment body or attach
        /// field. If they are unset, the concatenation simply loses that part, e.g. a subject "Pro"
        /// becomes "Pro-".
        /// </summary>
        public static string VersionCode { get; set; }
        public static string PaySuffix { get; set; }
        public static string FirstInstallTime { get; set; }
        public static string UpdateTime { get; set; }




        /// <summary>
        /// Stores the version, payment suffix and first-install time, and derives UpdateTime from
        /// the last write time of the application base directory, formatted as yyyy-MM-dd HH:mm:ss
        /// in local time. Call it once at startup, before any payment request reads these statics.
        /// </summary>
        public static void InitData(string version, string suffix, string time) {
            VersionCode = version;
            PaySuffix = suffix;
            FirstInstallTime = time;
            DirectoryInfo baseDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            UpdateTime = baseDir.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
        #endregion



        /// <summary>
        /// Chooses endpoints from ConfigHelper.GetServerMode. Only the exact string "1" selects the
        /// debug addresses; any other value, null included, selects release. The knowledge base is
        /// resolved last because its fallback is the base address chosen just before it.
        /// </summary>
        public ServerHelp() {
            string mode = ConfigHelper.GetServerMode();
            _baseUrlStr = mode == "1" ? _debugUrlStr : _releaseUrlStr;
            _payBaseUrlStr = mode == "1" ? _debugPayUrlStr : _releasePayUrlStr;
            _payLyUrlStr = mode == "1" ? _debugLyPayUrlStr : _releaseLyPayUrlStr;
            _baseKnowledgeUrlStr = ConfigHelper.GetSetting("KnowledgeUrl", _baseUrlStr);
        }




        #region 支付
        /// <summary>
        /// Requests a payment QR code for goodsInfo. The signed common fields are added first, then
        /// the product fields, with amount and VIP type sent as strings. A reply is accepted only
        /// when "succ" is true and "data" is present. In that case out_trade_no is stored on
        /// goodsInfo as a side effect and qr_code is returned. Every other outcome, including a
        /// network failure or a parse exception, returns null after logging.
        /// </summary>
        public string GetAliPayQrCode(GoodsInfo goodsInfo) {
            try {
                string url = _payBaseUrlStr + "/appPay/api/alipay/order/getQrCode";
                var dic = new Dictionary<string, object>();
                this.AddPayCommonInfoToDic(dic);
                dic.Add("functionId", goodsInfo.functionId);
                dic.Add("app_id", Utils.GetAliPayAppID());
                dic.Add("total_amount", goodsInfo.RealPrice.ToString());
                dic.Add("vipType", ((int)goodsInfo.VipType).ToString());
                dic.Add("subject", goodsInfo.subject + "-" + PaySuffix);
                dic.Add("spbill_create_ip", Utils.GetLocalIp());
                dic.Add("userId", goodsInfo.UserID);
                dic.Add("body", FirstInstallTime + "-" + UpdateTime);
                string result = new NetworkHelp().PayPost(url, dic);
                // PayPost returning null means there is no usable reply, which falls through to
                // the final null.
                if (result != null) {
                    Dictionary<string, object> resultDic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    bool isSucc = false;
                    if (resultDic.ContainsKey("succ")) {
                        // The unboxing cast expects a JSON boolean. A string such as "true" would
                        // throw here and end in the catch, which returns null.
                        isSucc = (bool)resultDic["succ"];
                    }

                    if (isSucc && resultDic.ContainsKey("data")) {
                        // The nested data object is turned back into text with ToString and parsed
                        // again as string pairs, so its members are read as their text.
                        Dictionary<string, string> data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(resultDic["data"].ToString());
                        // The order number is saved even if no qr_code follows, so goodsInfo can
                        // hold a number from a request that returns null.
                        if (data.ContainsKey("out_trade_no")) {
                            goodsInfo.AliPayOrderNumber = data["out_trade_no"];
                        }

                        if (data.ContainsKey("qr_code")) {
                            return data["qr_code"];
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("请求商品信息失败！", ex);
            }

            return null;
        }




        /// <summary>
        /// Same flow as GetAliPayQrCode, for the weixin endpoint, which uses different field names:
        /// appid, total_fee, body for the product name and attach for the install/update times. On
        /// success prepay_id is stored in goodsInfo.WeChatOrderNumber and code_url is returned.
        /// Every failure path returns null.
        /// </summary>
        public string GetWeChatPayQrCode(GoodsInfo goodsInfo) {
            try {
                string url = _payBaseUrlStr + "/appPay/api/weixin/order/getQrCode";
                var dic = new Dictionary<string, object>();
                this.AddPayCommonInfoToDic(dic);
                dic.Add("functionId", goodsInfo.functionId);
                dic.Add("appid", Utils.GetWeChatPayAppID());
                dic.Add("total_fee", goodsInfo.RealPrice.ToString());
                dic.Add("vipType", ((int)goodsInfo.VipType).ToString());
                dic.Add("body", goodsInfo.subject + "-" + PaySuffix);
                dic.Add("spbill_create_ip", Utils.GetLocalIp());
                dic.Add("userId", goodsInfo.UserID);
                dic.Add("attach", FirstInstallTime + "-" + UpdateTime);
                string result = new NetworkHelp().PayPost(url, dic);
                if (result != null) {
                    Dictionary<string, object> resultDic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    bool isSucc = false;
                    if (resultDic.ContainsKey("succ")) {
                        isSucc = (bool)resultDic["succ"];
                    }

                    if (isSucc && resultDic.ContainsKey("data")) {
                        Dictionary<string, string> data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(resultDic["data"].ToString());
                        if (data.ContainsKey("prepay_id")) {
                            goodsInfo.WeChatOrderNumber = data["prepay_id"];
                        }

                        if (data.ContainsKey("code_url")) {
                            return data["code_url"];
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("请求商品信息失败！", ex);
            }

            return null;
        }




        /// <summary>
        /// Adds the four fields every signed payment request carries. The nonce is 8
        /// cryptographically random bytes read as an unsigned 64-bit integer and written in
        /// decimal, so it has 1 to 20 digits. The sign is the upper-cased MD5 of
        /// noncestr=N&amp;timestamp=T&amp;key=K, with K taken from Utils.GetServicePayKey; K itself
        /// is never added. For example, nonce 42 and timestamp 1000 sign the text
        /// noncestr=42&amp;timestamp=1000&amp;key=K. Dictionary.Add throws on duplicates, so
        /// callers must not add these four keys themselves.
        /// </summary>
        private void AddPayCommonInfoToDic(Dictionary<string, object> attrDic) {
            byte[] nonceBytes = new byte[8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
                rng.GetBytes(nonceBytes);
            }
            string nonceStr = BitConverter.ToUInt64(nonceBytes, 0).ToString();
            string timeStamp = Utils.GetCurrentTimeStamp();
            string key = Utils.GetServicePayKey();
            string ps = $"noncestr={nonceStr}&timestamp={timeStamp}&key={key}";
            // The nonce and timestamp added below are the exact strings hashed here. Reformatting
            // either one after hashing would make sign disagree with the values sent.
            ps = Utils.GetMD5(ps).ToUpper();
            attrDic.Add("timestamp", timeStamp);
            attrDic.Add("noncestr", nonceStr);
            attrDic.Add("sign", ps);
            attrDic.Add("packageName", Utils.GetPackageName());
        }




        /// <summary>
        /// Creates an order on the configured trade endpoint with RestSharp and returns its
        /// tradeUrl. The user id and token come from User.Instance rather than from goodsInfo.
        /// There are three distinct outcomes. An HTTP success returns the URL, or null if the reply
        /// has no data object. An HTTP failure or an unreadable body returns an empty string. An
        /// exception while building or sending the request returns null.
        /// </summary>
        public string GetLYPayQrCode(GoodsInfo goodsInfo) {
            try {
                var request = new RestRequest(_payLyUrlStr, Method.POST, DataFormat.Json);
                CreatePaymentModel model = new CreatePaymentModel {
                    userId = User.Instance.UserID,
                    token = User.Instance.LenovoToken,
                    functionId = goodsInfo.functionId,
                    packageName = Utils.GetPackageName(),
                };
                // The partner order number is a 17-digit local timestamp (year through
                // milliseconds) followed by a four-digit random number from 1000 to 9998, because
                // Random.Next excludes its upper bound. The result is 21 characters long.
                model.partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString();
                model.productName = goodsInfo.subject + "-" + PaySuffix;
                model.productDesc = goodsInfo.subject + "-" + PaySuffix;
                // vipLength is the numeric value of the VipType enum. The price is sent twice,
                // once as the number and once as its string form.
                model.vipLength = (int)goodsInfo.VipType;
                model.price = goodsInfo.RealPrice;
                model.prices = goodsInfo.RealPrice.ToString();
                model.installDate = FirstInstallTime;
                // The version reported is that of the assembly containing this class, not
                // VersionCode.
                model.ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                request.AddJsonBody(model);
                var client = new RestClient
                {
                    Timeout = 30000
                };
                // RestSharp's Timeout is in milliseconds, so this waits up to 30 seconds. The
                // typed Post deserializes the JSON body into HttpPurchaseMessageModel.
                var response = client.Post<HttpPurchaseMessageModel>(request);
                if (response.IsSuccessful) {
                    try {
                        // response.Data can be null when the body does not deserialize, and the
                        // resulting exception becomes an empty string in the inner catch. A
                        // missing inner data object instead yields null through the
                        // null-conditional.
                        return response.Data.data?.tradeUrl;
                    }
                    catch (Exception) {
                        return "";
                    }

                }

                return "";
            }
            catch (Exception ex) {
                Logger.LogException("请求商品信息失败！", ex);
            }

            return null;
        }
        #endregion



        #region 请求云空间信息
        /// <summary>
        /// Fetches storage usage for user, sending the token only when it is non-null. The reply's
        /// token is written to User.Instance, not to the passed user, and it is written
        /// unconditionally, so a reply without a token clears the stored one. No reply gives null,
        /// and any exception is logged and also gives null.
        /// </summary>
        public CloudSpaceModel GetCloudSpaceInfo(User user) {
            try {
                string url = _baseUrlStr + "/user/getUserMemoryInfo";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                if (user.token != null) { attrDic.Add("token", user.token); }
                string result = new NetworkHelp().Post(url, attrDic);
                if (result == null) { return null; }
                CloudSpaceModel spaceModel = JsonConvert.DeserializeObject<CloudSpaceModel>(result);

                string token = spaceModel.token;
                //更新本地Token
                User.Instance.token = token;
                return spaceModel;
            }
            catch (Exception ex) {
                Logger.LogException("获取用户云空间信息时出错！", ex);
                return null;
            }
        }
        #endregion



        #region 用户注册
        /// <summary>
        /// Registers the account held in User.Instance, using its tempToken, email and password. An
        /// invite code is sent as recommendEmail only when it is non-empty. The reply goes through
        /// UserInfoDicConvert, which fills User.Instance and sets state. The method returns the
        /// resulting token, or null when there is no reply.
        /// </summary>
        public String UserRegister(ref string state) {
            try {
                string url = _baseUrlStr + "/user/registered";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("tmpToken", User.Instance.tempToken);
                attrDic.Add("password", User.Instance.Password);
                attrDic.Add("email", User.Instance.Email);
                if (!string.IsNullOrEmpty(User.Instance.inviteCode)) {
                    attrDic.Add("recommendEmail", User.Instance.inviteCode);
                }

                string result = new NetworkHelp().Post(url, attrDic);
                if (result != null) {
                    Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                    return this.UserInfoDicConvert(resultInfo, ref state);
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException("用户注册时出错！", ex);
                // Only an exception whose message is exactly "500" is reported through state, with
                // a null result; every other exception is logged and rethrown. The same rule
                // recurs in most of the account methods below.
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
                throw ex;
            }
        }




        /// <summary>
        /// Shared parser for the login, registration and token-check replies. It copies state and
        /// userId whenever they are present. VIP, linked-account and points data are touched only
        /// when token is non-empty, and in that case they are then saved through SaveVIPInfo. It
        /// returns the token value when the key exists, which can be an empty string, and null when
        /// the key is absent.
        /// </summary>
        private string UserInfoDicConvert(Dictionary<string, string> dic, ref string state) {
            if (dic.ContainsKey("state")) {
                state = dic["state"];
            }

            if (dic.ContainsKey("userId")) {
                string userId = dic["userId"];
                User.Instance.UserID = userId;
            }

            if (dic.ContainsKey("token")) {
                string token = dic["token"];
                if (!string.IsNullOrEmpty(token)) {
                    if (dic.ContainsKey("isVip")) {
                        string isVip = dic["isVip"];
                        // Only a case-insensitive "true" sets VIP. "false", an empty value or any
                        // other text clears it.
                        if (!string.IsNullOrEmpty(isVip) && isVip.ToLower().Equals("true")) {
                            User.Instance.IsVIP = true;
                        }
                        else {
                            User.Instance.IsVIP = false;
                        }

                        if (dic.ContainsKey("timeExpire")) {
                            string expireTime = dic["timeExpire"];
                            // Keeps only the first 10 characters, so a 19-character value shaped
                            // like yyyy-MM-dd HH:mm:ss is cut to yyyy-MM-dd. Shorter or empty
                            // values are stored unchanged. If timeExpire is absent while isVip is
                            // present, the previous expiry stays.
                            if (!String.IsNullOrEmpty(expireTime) && expireTime.Length > 10) {
                                expireTime = expireTime.Substring(0, 10);
                            }

                            User.Instance.VIPExpireTime = expireTime;
                        }
                    }
                    else {
                        // No isVip key is treated as not a member: the flag is cleared and the
                        // expiry emptied.
                        User.Instance.IsVIP = false;
                        User.Instance.VIPExpireTime = "";
                    }

                    // The presence of microsoftAccount alone marks the user as paying through that
                    // account, whatever its value.
                    if (dic.ContainsKey("microsoftAccount")) {
                        User.Instance.MicrosoftEmail = dic["microsoftAccount"];
                        User.Instance.IsMicrosoftPay = true;
                    }
                    else {
                        User.Instance.IsMicrosoftPay = false;
                    }

                    // Points change only when the key exists. An empty value becomes "0", and an
                    // absent key leaves the previous points in place.
                    if (dic.ContainsKey("points")) {
                        if (!string.IsNullOrEmpty(dic["points"])) {
                            User.Instance.points = dic["points"];
                        }
                        else {
                            User.Instance.points = "0";
                        }
                    }
                    this.SaveVIPInfo();
                }

                return token;
            }

            return null;
        }




        /// <summary>
        /// Writes the current VIP flag, expiry and user id from User.Instance to local
        /// configuration as JSON. Failures are logged and swallowed, so a failed save does not
        /// abort the login that triggered it.
        /// </summary>
        private void SaveVIPInfo() {
            try {
                VIPInfo model = new VIPInfo {
                    isVIP = MM.Constant.User.Instance.IsVIP,
                    vipExpireTime = MM.Constant.User.Instance.VIPExpireTime,
                    vipUserID = MM.Constant.User.Instance.UserID
                };
                string vipContent = JsonConvert.SerializeObject(model);
                ConfigHelper.UpdateVIPInfo(vipContent);
            }
            catch (Exception ex) {
                Logger.LogException("保存会员信息失败！", ex);
            }
        }




        /// <summary>
        /// Logs in with the email and password from User.Instance. state is preset to "500", so a
        /// missing reply, or a reply without a state field, reports "500" to the caller. Otherwise
        /// the reply goes through UserInfoDicConvert and its token is returned. Exceptions follow
        /// the same rule as in UserRegister.
        /// </summary>
        public String UserLogIn(ref string state) {
            try {
                string url = _baseUrlStr + "/user/login";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("email", User.Instance.Email);
                attrDic.Add("password", User.Instance.Password);

                state = "500";
                string result = new NetworkHelp().Post(url, attrDic);
                if (result == null) { return null; }
                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                return this.UserInfoDicConvert(resultInfo, ref state);
            }
            catch (Exception ex) {
                Logger.LogException("用户登录时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
                throw ex;
            }
        }




        /// <summary>
        /// Logs in to the shared-data endpoint with email and password. Unlike UserLogIn, it does
        /// not use UserInfoDicConvert: only state and token are read, and the token is stored in
        /// User.Instance.token and returned. state is left unchanged when the reply is missing or
        /// has no state field.
        /// </summary>
        public String ShareAccountLogIn(ref string state) {
            try {
                string url = _baseUrlStr + "/user/loginSharedData";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("email", User.Instance.Email);
                attrDic.Add("password", User.Instance.Password);

                string result = new NetworkHelp().Post(url, attrDic);
                if (result == null) { return null; }

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }

                if (resultInfo.ContainsKey("token")) {
                    string token = resultInfo["token"];
                    User.Instance.token = token;
                    return token;
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException("用户登录时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
                throw ex;
            }
        }




        /// <summary>
        /// Validates the stored token. state is cleared first, so a missing reply leaves it empty
        /// and keeps the current token. Otherwise the value returned by UserInfoDicConvert replaces
        /// User.Instance.token. A reply without a token field therefore sets the token to null, and
        /// a reply with an empty token sets it to empty.
        /// </summary>
        public void UserTokenLogin(ref string state) {
            try {
                state = "";

                string url = _baseUrlStr + "/user/checkedToken";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                if (User.Instance.token != null) {
                    attrDic.Add("token", User.Instance.token);
                }

                string result = new NetworkHelp().Post(url, attrDic);
                if (result == null) { return; }

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                string token = this.UserInfoDicConvert(resultInfo, ref state);
                User.Instance.token = token;
            }
            catch (Exception ex) {
                Logger.LogException("Token登录时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return;
                }

                throw ex;
            }
        }




        /// <summary>
        /// Sends the stored token to the same shared-data path that ShareAccountLogIn uses. The
        /// token is replaced only if the reply carries one, and state defaults to empty when the
        /// reply has none.
        /// </summary>
        public void SharedTokenLogin(ref string state) {
            try {
                string url = _baseUrlStr + "/user/loginSharedData";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", User.Instance.token);
                string result = new NetworkHelp().Post(url, attrDic);

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                state = "";
                if (resultInfo.ContainsKey("token")) {
                    User.Instance.token = resultInfo["token"];
                }

                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }
            }
            catch (Exception ex) {
                Logger.LogException("Token登录时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return;
                }

                throw ex;
            }
        }




        /// <summary>
        /// Changes the password using oldPassword and Password from User.Instance, and copies state
        /// when it is present. The token from the reply is returned, or null, but it is not stored;
        /// the caller decides whether to keep it.
        /// </summary>
        public string ChangePassword(ref string state) {
            try {
                string url = _baseUrlStr + "/user/changepassword";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("email", User.Instance.Email);
                attrDic.Add("oldPassword", User.Instance.oldPassword);
                attrDic.Add("newPassword", User.Instance.Password);
                string result = new NetworkHelp().Post(url, attrDic);

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }
                if (resultInfo.ContainsKey("token")) {
                    return resultInfo["token"];
                }
                return null;

            }
            catch (Exception ex) {
                Logger.LogException("修改密码时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
                throw ex;
            }
        }




        /// <summary>
        /// Sets a new password for the email using the temporary token in User.Instance. A missing
        /// reply gives null and leaves state unchanged. Otherwise state and token are read as in
        /// ChangePassword.
        /// </summary>
        public String ResetPassword(ref string state) {
            try {
                string url = _baseUrlStr + "/user/resetpassword";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("email", User.Instance.Email);
                attrDic.Add("tmpToken", User.Instance.tempToken);
                attrDic.Add("password", User.Instance.Password);
                string result = new NetworkHelp().Post(url, attrDic);

                if (result != null) {
                    Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                    if (resultInfo.ContainsKey("state")) {
                        state = resultInfo["state"];
                    }

                    if (resultInfo.ContainsKey("token")) {
                        return resultInfo["token"];
                    }
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException("重置密码时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
                throw ex;
            }
        }




        /// <summary>
        /// Asks the server to send a verification code to email, with codeType sent as its decimal
        /// string in the method field. It returns the reply's state, or an empty string when there
        /// is no reply or no state. An exception with message "500" makes it return "500" directly,
        /// since there is no ref parameter to set.
        /// </summary>
        public String GetVerifyCode(String email, Int32 codeType) {
            try {
                string url = _baseUrlStr + "/user/getCode";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("to", email);
                attrDic.Add("method", codeType.ToString());
                string result = new NetworkHelp().Post(url, attrDic);

                if (result != null) {
                    string state = "";
                    Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                    if (resultInfo.ContainsKey("state")) {
                        state = resultInfo["state"];
                    }

                    return state;
                }
                return "";
            }
            catch (Exception ex) {
                Logger.LogException("获取验证码时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    return "500";
                }

                throw ex;
            }
        }




        /// <summary>
        /// Checks a code for email and returns the temporary token from the reply, or null. On any
        /// exception, an error event carrying the exception text is reported through
        /// IncidentReporting before logging. The usual rule then applies: message "500" sets state
        /// and returns null, and anything else is rethrown.
        /// </summary>
        public String CheckVerifyCode(String email, String verifyCode, ref string state) {
            String tmpToken = null;

            try {
                string url = _baseUrlStr + "/user/checkedCode";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("email", email);
                attrDic.Add("code", verifyCode);
                string result = new NetworkHelp().Post(url, attrDic);

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }

                if (resultInfo.ContainsKey("tmpToken")) {
                    tmpToken = resultInfo["tmpToken"];
                    return tmpToken;
                }
            }
            catch (Exception ex) {
                IncidentReporting.SelfBuiltWarehouseDataUpload.LoginOrRegistrationDataUpload(
                    IncidentReporting.Operation.LoginOrRegistrationOperation.ActionType.RegisterForverificationCode,
                    IncidentReporting.Operation.LoginOrRegistrationOperation.State.Error, ex + "", "核验验证码");

                Logger.LogException("核验验证码时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }

                throw ex;
            }

            return null;
        }




        /// <summary>
        /// Posts a new points value for the user. Only on state "200" does it subtract 10 from the
        /// locally held points and save the user log, whatever amount was posted; for example, a
        /// stored "25" becomes "15". double.Parse throws if the stored points are not numeric, and
        /// the catch rethrows with the original stack.
        /// </summary>
        public void UpdateIntegral(string points) {
            try {
                string state = "";
                string url = _baseUrlStr + "/user/updatePoints";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("points", points);
                attrDic.Add("userId", User.Instance.UserID);
                attrDic.Add("token", User.Instance.token);
                string result = new NetworkHelp().Post(url, attrDic);

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }
                if (state == "200") {
                    double p = double.Parse(User.Instance.points);
                    User.Instance.points = (p - 10).ToString();
                    ConfigHelper.UpdateUserLog();
                }

            }
            catch (Exception) {
                throw;
            }
        }




        //请求调查问卷
        public String GetSpecialWebUrl(ref string state) {
            // Returns the questionnaire URL only for state "200", and an empty string otherwise.
            // The request is a plain GET with no token. state comes from the reply's state field,
            // so a reply without that field throws.
            string url = "";
            try {
                string requestUrl = _baseUrlStr + "/questionnaire/getQuestionnaire";
                string res = new NetworkHelp().Get(requestUrl);
                JObject jsonObj = (JObject)JsonConvert.DeserializeObject(res);
                state = jsonObj["state"].ToString();
                if (state.Equals("200")) {
                    url = jsonObj["url"].ToString();
                }
            }
            catch (Exception ex) {
                Logger.LogException("请求调查问卷时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
                throw ex;
            }
            return url;



        }
        /// <summary>
        /// 请求AB测试类型
        /// </summary>
        /// <returns></returns>
        public string GetABTestType() {
            // Posts an empty form with a 3000 ms timeout. Any reply yields a type: the server's
            // testType on state "200", otherwise "Z". Null is returned only when there is no
            // reply, or for an exception with message "500".
            try {
                string url = _baseUrlStr + "/ab/getAbTest";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                string result = new NetworkHelp().Post(url, attrDic, 3000);
                string abType = "";
                if (result != null) {
                    JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                    string state = resultInfo["state"].ToString();
                    if (state.Equals("200") && resultInfo.ContainsKey("testType")) {
                        abType = resultInfo["testType"].ToString();
                    }
                    if (string.IsNullOrEmpty(abType)) {
                        abType = "Z";
                    }

                    return abType;
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException(this.GetType().FullName, ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    return null;
                }

                throw ex;
            }
        }

        //请求AB测试记录
        public List<ABTestInfo> GetABTestInfos() {
            // Returns the test records from data on state "200", and null for any other outcome.
            // Unlike GetABTestType, every exception is logged and swallowed.
            try {
                string url = _baseUrlStr + "/ab/getAbTestRecords";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                string result = new NetworkHelp().Post(url, attrDic, 3000);
                if (result != null) {
                    JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                    string state = resultInfo["state"].ToString();
                    if (state.Equals("200") && resultInfo.ContainsKey("data")) {
                        string data = resultInfo["data"].ToString();
                        if (!string.IsNullOrEmpty(data)) {
                            return JsonConvert.DeserializeObject<List<ABTestInfo>>(data);
                        }
                    }
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException(this.GetType().FullName, ex);
                return null;
            }
        }

        /// <summary>
        /// Fetches goods and prices for an A/B test label and value. It uses the signed payment
        /// fields and PayPost but the main service address, and it judges success by state "200"
        /// rather than by the succ flag the QR-code calls use. value is added as an int, not a
        /// string. The goods list from data is returned, or null.
        /// </summary>
        public List<GoodsInfo> GetABTestPrice(string testName, int value) {
            try {
                string url = _baseUrlStr + "/ab/getAppPayPriceV2";
                var dic = new Dictionary<string, Object>();
                this.AddPayCommonInfoToDic(dic);
                dic.Add("token", User.Instance.token);
                dic.Add("label", testName);
                dic.Add("value", value);
                string result = new NetworkHelp().PayPost(url, dic);
                if (result != null) {
                    Dictionary<string, object> resultDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    string state = "";
                    if (resultDic.ContainsKey("state")) {
                        state = resultDic["state"].ToString();
                    }

                    if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                        if (resultDic.ContainsKey("data")) {
                            string message = resultDic["data"].ToString();
                            return JsonConvert.DeserializeObject<List<GoodsInfo>>(message);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("请求商品信息失败！", ex);
            }

            return null;
        }




        #endregion



        #region 数据请求
        /// <summary>
        /// 请求项目列表
        /// </summary>
        /// <param name="state">"200"代表成功</param>
        /// <returns></returns>
        public List<Project> RequestProjectList(ref String state) {
            // Lists the user's projects. It returns null when there is no reply, the parsed list
            // when state is "200" and tworkspaces has items, and an empty list for any other
            // reply. The token in the reply replaces the stored one only while the user is online.
            try {
                string url = _baseUrlStr + "/data/dataSynchronousList";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", User.Instance.token);
                string result = new NetworkHelp().Post(url, attrDic);
                if (result == null) { return null; }

                JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                state = (string)resultInfo["state"];
                if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                    string token = (string)resultInfo["token"];
                    //更新本地Token
                    if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
                    JArray datas = (JArray)resultInfo["tworkspaces"];
                    if (datas != null && datas.Count > 0) {
                        List<Project> returnList = new List<Project>();
                        foreach (JToken tmpInfo in datas) {
                            Project project = new Project();
                            // identifier and name are copied only when non-empty, so a Project can
                            // keep default values for either one.
                            if (!string.IsNullOrEmpty(tmpInfo["identifier"].ToString()))
                                project.identifier = tmpInfo["identifier"].ToString();
                            if (!string.IsNullOrEmpty(tmpInfo["name"].ToString()))
                                project.name = tmpInfo["name"].ToString();
                            returnList.Add(project);
                        }
                        if (returnList.Count > 0) return returnList;
                    }
                }

            }
            catch (Exception ex) {
                Logger.LogException("请求项目列表时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }

                throw ex;
            }

            return new List<Project>();
        }




        /// <summary>
        /// 请求经云端的导图回收站数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public List<TopFileDeleteRecord> RequestTopFileDelRecords(User user, ref String state) {
            // Starts as an empty list, so every failure, including logged exceptions, returns an
            // empty list rather than null. state is left unchanged when there is no reply.
            List<TopFileDeleteRecord> fileDelRecordsList = new List<TopFileDeleteRecord>();

            try {
                string url = _baseUrlStr + "/recycle/getFileDeleteRecord";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                // Uses a 60000 ms timeout. On state "200" the whole reply is parsed as FileDelInfo
                // with nulls ignored, and its data list is returned. The token is refreshed on the
                // passed user, not on User.Instance.
                string result = new NetworkHelp().Post(url, attrDic, 60000);
                if (result != null) {
                    JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                    state = (string)resultInfo["state"];
                    if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                        JsonSerializerSettings settings = new JsonSerializerSettings();
                        settings.NullValueHandling = NullValueHandling.Ignore;
                        if (resultInfo.ContainsKey("data")) {
                            FileDelInfo fileDelModel = JsonConvert.DeserializeObject<FileDelInfo>(result, settings);
                            if (fileDelModel != null) {
                                fileDelRecordsList = fileDelModel.data;
                            }
                        }

                        string token = (string)resultInfo["token"];
                        //更新本地Token
                        if (!string.IsNullOrEmpty(token) && user.isOnline) user.token = token;
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("获取云端删除项目信息出错！", ex);
            }

            return fileDelRecordsList;
        }




        /// <summary>
        /// 请求云端的项目数据信息
        /// </summary>
        /// <param name="state">"200"代表成功</param>
        /// <returns></returns>
        public CloudDataInfo RequestDataInfoList(User user, out DataRequestResult dataRequestResult, bool DebugLog = false) {
            // Fetches cloud project metadata through the gzip stream request with a 6000 ms
            // timeout. dataRequestResult gets state, userId and email whatever the state is, so
            // callers can tell which account answered. The CloudDataInfo is parsed only for state
            // "200". Every failure returns the empty CloudDataInfo created here, and exceptions
            // are logged and swallowed.
            CloudDataInfo cloudDataInfo = new CloudDataInfo();

            dataRequestResult = new DataRequestResult();

            try {
                string url = _baseUrlStr + "/data/dataInfoGzipList";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                NetworkHelp networkHelp = new NetworkHelp();
                HttpWebRequest request = null;
                // The request reference stays local, so the caller cannot cancel this call.
                string result = networkHelp.Request4GZipStream(url, ref request, attrDic, 6000);
                if (result == null) { return cloudDataInfo; }

                JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);

                string state = string.Empty;
                if (resultInfo.ContainsKey("state")) {
                    state = (string)resultInfo["state"];
                    dataRequestResult.State = state;
                }

                if (resultInfo.ContainsKey("userId")) {
                    dataRequestResult.UserId = (string)resultInfo["userId"];
                }

                if (resultInfo.ContainsKey("email")) {
                    dataRequestResult.UserEmail = (string)resultInfo["email"];
                }

                if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    cloudDataInfo = JsonConvert.DeserializeObject<CloudDataInfo>(result, settings);

                    string token = (string)resultInfo["token"];
                    //更新本地Token
                    if (!string.IsNullOrEmpty(token) && user.isOnline) user.token = token;
                }
            }
            catch (Exception ex) {
                Logger.LogException("获取云端项目信息出错！", ex);
            }

            return cloudDataInfo;
        }




        /// <summary>
        /// 请求云端备份记录列表
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public CloudBackupInfo RequestCloudBackupInfo(User user) {
            // Returns the backup list deserialized straight from the reply. Any exception,
            // including a failed parse, becomes an object with state "500".
            try {
                string url = _baseUrlStr + "/data/getUserDataBackupList";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                string result = new NetworkHelp().Post(url, attrDic);

                return JsonConvert.DeserializeObject<CloudBackupInfo>(result);
            }
            catch (Exception ex) {
                Logger.LogException("请求云端备份记录列表时出错！", ex);
                return new CloudBackupInfo {
                    state = "500"
                };
            }
        }




        /// <summary>
        /// 备份云端数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public void BackupCloudData(User user, ref string state) {
            // Asks the server to back up the user's data and reports only the reply's state. Every
            // exception sets state to "500".
            try {
                string url = _baseUrlStr + "/data/dataBackup";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                string result = new NetworkHelp().Post(url, attrDic);

                JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                state = resultInfo["state"].ToString();
            }
            catch (Exception ex) {
                Logger.LogException("备份云端数据时出错！", ex);
                state = "500";
                return;
            }
        }




        /// <summary>
        /// 恢复指定的云端历史备份数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public void RestoreCloudHistoryData(User user, CloudDataRestoreInfo dataRestoreInfo, ref string state, out string uploadTime) {
            // uploadTime starts empty and is filled only on state "200" when the reply carries it.
            // lineId selects the backup, and identifiers selects the items to restore. Any
            // exception sets state to "500" and leaves uploadTime empty.
            uploadTime = string.Empty;

            try {
                string url = _baseUrlStr + "/data/dataRecovery";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                attrDic.Add("lineId", dataRestoreInfo.lineId);
                attrDic.Add("identifiers", dataRestoreInfo.identifiers);
                string result = new NetworkHelp().Post(url, attrDic);

                JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                state = resultInfo["state"].ToString();
                //从服务端获取实际的备份时间
                if (!string.IsNullOrEmpty(state) && state.Equals("200") && resultInfo.ContainsKey("uploadTime")) {
                    uploadTime = resultInfo["uploadTime"].ToString();
                }
            }
            catch (Exception ex) {
                Logger.LogException("恢复云端指定历史数据时出错！", ex);
                state = "500";
                uploadTime = string.Empty;
                return;
            }
        }




        /// <summary>
        /// 获取云端备份数据的项目列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="httpWebRequest"></param>
        /// <param name="lineId"></param>
        /// <returns></returns>
        public CloudBackupProjectInfo RequestDataBackupProjectList(User user, ref HttpWebRequest httpWebRequest, string lineId) {
            // The argument checks sit outside the try, so a missing lineId or user throws to the
            // caller instead of returning state "500". httpWebRequest is passed by ref, so the
            // caller holds the live request.
            if (string.IsNullOrEmpty(lineId))
                throw new Exception("lineId 不可为空！");

            if (user == null)
                throw new Exception("用户信息不可为空！");

            try {
                string url = _baseUrlStr + "/data/getDataPreviewTfileList";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                attrDic.Add("lineId", lineId);
                string result = new NetworkHelp().Post(url, attrDic, ref httpWebRequest);

                return JsonConvert.DeserializeObject<CloudBackupProjectInfo>(result);
            }
            catch (Exception ex) {
                Logger.LogException("请求云端备份记录列表时出错！", ex);
                return new CloudBackupProjectInfo {
                    state = "500"
                };
            }
        }




        /// <summary>
        /// 获取云端备份数据上某文件
        /// </summary>
        /// <param name="user"></param>
        /// <param name="httpWebRequest"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public CloudBackupFileInfo RequestDataBackupFileInfo(User user, ref HttpWebRequest httpWebRequest, string fileId) {
            // Same pattern as RequestDataBackupProjectList, keyed by the file identifier: invalid
            // arguments throw, and other failures return state "500".
            if (string.IsNullOrEmpty(fileId))
                throw new Exception("请求文件id不可为空！");

            if (user == null)
                throw new Exception("用户信息不可为空！");

            try {
                string url = _baseUrlStr + "/data/getDataPreviewTnodeList";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                attrDic.Add("identifier", fileId);
                string result = new NetworkHelp().Post(url, attrDic, ref httpWebRequest);

                return JsonConvert.DeserializeObject<CloudBackupFileInfo>(result);
            }
            catch (Exception ex) {
                Logger.LogException("请求云端备份记录列表时出错！", ex);
                return new CloudBackupFileInfo {
                    state = "500"
                };
            }
        }




        /// <summary>
        /// 请求还原时对应用户的云端可还原项目信息
        /// </summary>
        /// <param name="user">用于获取Token的用户账号</param>
        /// <param name="httpWebRequest">用于断网取消等情况的HttpWebRequest</param>
        /// <param name="downloadCallBack">接收到返回数据后的回调方法</param>
        public void RequestUsersCloudDataInfo(User user, ref HttpWebRequest httpWebRequest, DataRestoreDownloadCallBack downloadCallBack) {
            // The null check comes before the try, so a missing user throws instead of reaching
            // the callback.
            if (user == null)
                throw new Exception("用户信息不可为空！");

            // One result object is shared by every callback invocation and changed each time, so a
            // callback that keeps a reference to it sees later updates.
            DataRequestResult dataRequestResult = new DataRequestResult();

            try {
                string url = _baseUrlStr + "/data/getDataListByUserId";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                NetworkHelp networkHelp = new NetworkHelp();
                networkHelp.Request4GZipStream(url, ref httpWebRequest, attrDic, delegate (double progress,
                    string result, string state) {
                        dataRequestResult.State = state;

                        // Only progress 100 with a non-empty body counts as complete and is
                        // parsed. Every earlier report passes a null model along with the latest
                        // state. The user id and email from the parsed model are copied into the
                        // result before the final callback.
                        if (progress == 100 && !string.IsNullOrEmpty(result)) {
                            DataRestoreModel dataRestoreModel = JsonConvert.DeserializeObject<DataRestoreModel>(result);
                            //添加用户信息至回调结果中
                            dataRequestResult.UserId = dataRestoreModel.userId;
                            dataRequestResult.UserEmail = dataRestoreModel.email;

                            downloadCallBack?.Invoke(progress, dataRestoreModel, dataRequestResult);
                        }
                        else {
                            downloadCallBack?.Invoke(progress, null, dataRequestResult);
                        }
                    });
            }
            catch (Exception ex) {
                // An exception here is reported through the callback with progress 0 and state
                // "500", so the caller is still called back when setting up or sending the request
                // throws.
                Logger.LogException("请求云端备份记录列表时出错！", ex);
                dataRequestResult.State = "500";
                downloadCallBack?.Invoke(0, null, dataRequestResult);
            }
        }




        /// <summary>
        /// 请求知识库可添加的目录结构
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public List<string> RequestKnowledgeLibDirectory(User user, ref String state) {
            // Posts with no body to the knowledge-library address. The request and the parse sit
            // outside the try, so network or parse errors reach the caller; only the list building
            // is guarded. Each item of data is returned as its JSON text, and non-200 replies or
            // an empty data array give an empty list.
            string url = _baseKnowledgeUrlStr + "/paperMenu/getPaperMenuRootNode";
            string result = new NetworkHelp().Post(url);
            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);

            state = resultInfo["state"].ToString();
            state = (string)resultInfo["state"];
            try {
                if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                    JArray dataList = (JArray)resultInfo["data"];
                    if (dataList != null && dataList.Count > 0) {
                        List<String> returnList = new List<string>();
                        foreach (JToken dic in dataList) {
                            string menuTreeInfo = dic.ToString();
                            if (!string.IsNullOrEmpty(menuTreeInfo)) {
                                returnList.Add(menuTreeInfo);
                            }
                        }

                        return returnList;
                    }
                }
            }
            catch (Exception ex) {
                Logger.LogException("请求项目列表时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
            }

            return new List<String>();
        }




        /// <summary>
        /// 知识库目录上传
        /// </summary>
        /// <param name="user"></param>
        /// <param name="state">"200"代表成功</param>
        /// <returns></returns>
        public List<KnowledgeUploadResultModel> UploadKnowledgeLib(User user, string name,
            string sourceName, List<Dictionary<string, string>> data, ref String state) {
            // Uploads knowledge-library entries under pathName, adding originalPathName only when
            // sourceName is non-empty. It returns the parsed data list on state "200" and an empty
            // list otherwise. An exception with message "500" sets state and returns null. Any
            // other exception is logged and also ends in an empty list; it is not rethrown.
            try {
                List<KnowledgeUploadResultModel> returnList = new List<KnowledgeUploadResultModel>();
                string url = _baseKnowledgeUrlStr + "/paperMenu/automaticCreateData";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                attrDic.Add("data", data);
                attrDic.Add("pathName", name);
                if (!string.IsNullOrEmpty(sourceName)) {
                    attrDic.Add("originalPathName", sourceName);
                }

                string result = new NetworkHelp().Post(url, attrDic);

                JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                state = resultInfo["state"].ToString();
                if (!string.IsNullOrEmpty(state) && state.Equals("200") && resultInfo.ContainsKey("data")) {
                    returnList = JsonConvert.DeserializeObject<List<KnowledgeUploadResultModel>>(resultInfo["data"].ToString());
                }

                return returnList;
            }
            catch (Exception ex) {
                Logger.LogException("请求项目列表时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
            }

            return new List<KnowledgeUploadResultModel>();
        }
        #endregion



        #region 文件下载
        /// <summary>
        /// 下载云端的文件数据
        /// </summary>
        /// <param name="fileLists">请求数据的tfiles列表</param>
        /// <param name="downloadCallBack">数据获取到的回调</param>
        public void DownloadCloudFile(List<FileList> fileLists, ref HttpWebRequest httpWebRequest, DataDownloadCallBack downloadCallBack) {
            // Downloads the listed map files through the gzip stream request and reports progress
            // through downloadCallBack. As in RequestUsersCloudDataInfo, only progress 100 with a
            // body is parsed as a DownloadModel (with nulls ignored), and one result object is
            // reused across reports. The session token comes from User.Instance.
            DataRequestResult dataRequestResult = new DataRequestResult();

            try {
                string url = _baseUrlStr + "/data/fileGzipSynchronousDownload";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", User.Instance.token);
                attrDic.Add("tfiles", fileLists);
                NetworkHelp networkHelp = new NetworkHelp();
                networkHelp.Request4GZipStream(url, ref httpWebRequest, attrDic, delegate (double progress,
                    string result, string state) {
                        dataRequestResult.State = state;

                        if (progress == 100 && !string.IsNullOrEmpty(result)) {
                            JsonSerializerSettings settings = new JsonSerializerSettings();
                            settings.NullValueHandling = NullValueHandling.Ignore;

                            DownloadModel downloadModel = JsonConvert.DeserializeObject<DownloadModel>(result, settings);
                            //添加用户信息至回调结果中
                            dataRequestResult.UserId = downloadModel.userId;
                            dataRequestResult.UserEmail = downloadModel.email;

                            downloadCallBack?.Invoke(progress, downloadModel, dataRequestResult);
                        }
                        else {
                            downloadCallBack?.Invoke(progress, null, dataRequestResult);
                        }
                    });
            }
            catch (Exception ex) {
                Logger.LogException("下载云端文件时出错！", ex);
                dataRequestResult.State = "500";
                downloadCallBack?.Invoke(0, null, dataRequestResult);
            }
        }




        /// <summary>
        /// 请求云端回收站的文件数据
        /// </summary>
        /// <param name="fileIDs">请求数据的tfiles列表</param>
        /// <param name="downloadCallBack">数据获取到的回调</param>
        public void DownloadCloudRecycleFile(List<string> fileIDs, ref HttpWebRequest httpWebRequest,
            DataDownloadCallBack dataDownloadCallBack) {

            // Same as DownloadCloudFile, but for recycle-bin files: the file ids are sent as
            // tfiles and the timeout is 240000 ms, which is four minutes.
            DataRequestResult dataRequestResult = new DataRequestResult();

            try {
                string url = _baseUrlStr + "/recycle/dataFileRecycleGzipDownload";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", User.Instance.token);
                attrDic.Add("tfiles", fileIDs);
                NetworkHelp requestHelp = new NetworkHelp();
                requestHelp.Request4GZipStream(url, ref httpWebRequest, attrDic,
                    delegate (double progress, string result, string state) {
                        dataRequestResult.State = state;

                        if (progress == 100 && !string.IsNullOrEmpty(result)) {
                            JsonSerializerSettings settings = new JsonSerializerSettings();
                            settings.NullValueHandling = NullValueHandling.Ignore;

                            DownloadModel downloadModel = JsonConvert.DeserializeObject<DownloadModel>(result, settings);

                            //添加用户信息至回调结果中
                            dataRequestResult.UserId = downloadModel.userId;
                            dataRequestResult.UserEmail = downloadModel.email;

                            dataDownloadCallBack?.Invoke(progress, downloadModel, dataRequestResult);
                        }

                        else {
                            dataDownloadCallBack?.Invoke(progress, null, dataRequestResult);
                        }
                    }, 240000);
            }
            catch (Exception ex) {
                Logger.LogException("下载云端回收站文件时出错！", ex);

                dataRequestResult.State = "500";
                dataDownloadCallBack?.Invoke(0, null, dataRequestResult);
            }
        }
        #endregion



        /// <summary>
        /// 请求云端的差异项目
        /// </summary>
        /// <param name="items">本地项目的数据ID对列表</param>
        /// <param name="state">"200"代表成功</param>
        /// <returns></returns>
        public DownloadModel RequestProjectData(List<Project> items, ref string state) {
            // Requests the server's data for the given projects. items are serialized into a JSON
            // string that goes in a single form field, and the field is omitted for a null or
            // empty list. The parsed DownloadModel is returned with nulls ignored, or null when
            // there is no reply. state changes only under the "500" exception rule; the model's
            // own state field carries the reply's state.
            try {
                string url = _baseUrlStr + "/data/dataSynchronousDownload";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", User.Instance.token);
                if (items != null && items.Count > 0) {
                    string serviceItems = JsonConvert.SerializeObject(items);
                    attrDic.Add("tworkspaces", serviceItems);
                }

                string result = new NetworkHelp().Post(url, attrDic);
                if (result == null) { return null; }
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                return JsonConvert.DeserializeObject<DownloadModel>(result, settings);
            }
            catch (Exception ex) {
                Logger.LogException("请求指定云端项目数据时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }

                throw ex;
            }
        }




        /// <summary>
        /// 请求差异项目并通过代理方法接收数据
        /// </summary>
        /// <param name="items"></param>
        /// <param name="dataDownloadCallBack"></param>
        public void RequestProjectData(List<Project> items, DataDownloadCallBack dataDownloadCallBack) {
            // Callback form of RequestProjectData. Unlike the gzip downloads, it parses any
            // non-empty result, whatever the progress. An exception is reported once with progress
            // 0 and state "500" and then rethrown, so the caller sees both.
            DataRequestResult dataRequestResult = new DataRequestResult();
            try {
                string url = _baseUrlStr + "/data/dataSynchronousDownload";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", User.Instance.token);
                if (items != null && items.Count > 0) {
                    string serviceItems = JsonConvert.SerializeObject(items);
                    attrDic.Add("tworkspaces", serviceItems);
                }

                new NetworkHelp().Post(url, attrDic, delegate (double progress, string result, string state) {
                    dataRequestResult.State = state;
                    if (!string.IsNullOrEmpty(result)) {
                        JsonSerializerSettings settings = new JsonSerializerSettings();
                        settings.NullValueHandling = NullValueHandling.Ignore;
                        DownloadModel downloadModel = JsonConvert.DeserializeObject<DownloadModel>(result, settings);
                        dataRequestResult.UserId = downloadModel.userId;
                        dataRequestResult.UserEmail = downloadModel.email;

                        dataDownloadCallBack?.Invoke(progress, downloadModel, dataRequestResult);
                    }

                    else {
                        dataDownloadCallBack?.Invoke(progress, null, dataRequestResult);
                    }
                });
            }
            catch (Exception ex) {
                Logger.LogException("请求项目数据时出错！", ex);
                dataRequestResult.State = "500";
                dataDownloadCallBack?.Invoke(0, null, dataRequestResult);
                throw ex;
            }
        }


        /// <summary>
        /// 请求节点的图片信息
        /// </summary>
        /// <param name="mapModels">请求节点对应的MapModels列表</param>
        /// <param name="imagesAttribute">元素内容包含服务器的图片属性信息</param>
        /// <returns>返回节点URL图片对</returns>
        public Dictionary<string, List<CloudImageURI>> RequestImageURIs(List<MapModel> mapModels,
            ref HttpWebRequest httpWebRequest, out DataRequestResult dataRequestResult) {
            // Only maps of type MMap contribute identifiers; other map types are dropped before
            // the request.
            List<string> tfileIds = new List<string>();
            mapModels.ForEach(delegate (MapModel mapModel) {
                if (mapModel.FileType == MMMapType.MMap) {
                    tfileIds.Add(mapModel.Identifier);
                }
            });

            // This method has no try, so network and parse errors propagate to the caller. The
            // returned dictionary stays empty unless state is "200" and tfiles exists.
            // dataRequestResult records state, userId and email whenever the reply has them. gzip
            // is sent as the number 0.
            dataRequestResult = new DataRequestResult();

            Dictionary<string, List<CloudImageURI>> returnDic = new Dictionary<string, List<CloudImageURI>>();
            string url = _baseUrlStr + "/data/getImageUrlByTfile";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            attrDic.Add("tfiles", tfileIds);
            attrDic.Add("gzip", 0);
            string result = new NetworkHelp().Post(url, attrDic, ref httpWebRequest);
            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            if (resultInfo.ContainsKey("state")) {
                string state = (string)resultInfo["state"];
                if (!string.IsNullOrEmpty(state) && state.Equals("200") && resultInfo.Property("tfiles") != null) {
                    returnDic = JsonConvert.DeserializeObject<Dictionary<string, List<CloudImageURI>>>
                        (resultInfo["tfiles"].ToString());
                }

                dataRequestResult.State = state;
            }

            if (resultInfo.ContainsKey("userId")) {
                dataRequestResult.UserId = (string)resultInfo["userId"];
            }

            if (resultInfo.ContainsKey("email")) {
                dataRequestResult.UserEmail = (string)resultInfo["email"];
            }

            return returnDic;
        }




        /// <summary>
        /// 请求各Attachment对应的云端链接
        /// </summary>
        /// <param name="imageRecords"></param>
        /// <param name="httpWebRequest"></param>
        /// <returns></returns>
        public ImageURLInfo RequestImageURIs(List<ImageRecord> imageRecords, ref HttpWebRequest httpWebRequest) {
            // Asks for download links for the given image records. The whole reply is deserialized
            // as ImageURLInfo, and any exception becomes state "500".
            try {
                string url = _baseUrlStr + "/file/downloadImageUrl";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", User.Instance.token);
                attrDic.Add("data", imageRecords);
                var result = new NetworkHelp().Post(url, attrDic, ref httpWebRequest);

                return JsonConvert.DeserializeObject<ImageURLInfo>(result);
            }
            catch (Exception ex) {
                Logger.LogException("请求具体节点链接时出错！", ex);
                return new ImageURLInfo {
                    state = "500"
                };
            }
        }




        /// <summary>
        /// 下载图片并自动保存文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] DownloadImage(string url, string path) {
            // Downloads url and hands the response stream to SaveImage, which writes it to path
            // and returns the bytes.
            return new NetworkHelp().GetImageToLocal(url, SaveImage, path);
        }




        /// <summary>
        /// 下载图片并自动保存文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] DownloadImage(string url, string path, ref HttpWebRequest httpWebRequest) {
            // Overload that exposes the live request through httpWebRequest, so the caller can
            // hold or cancel it.
            return new NetworkHelp().GetImageToLocal(url, SaveImage, path, ref httpWebRequest);
        }




        /// <summary>
        /// Picks the download routine by source: fromAliOSS selects GetImageFromAliOSS, and
        /// otherwise GetImageFromMindMakerServer is used. imageCallback is passed on unchanged, and
        /// nothing is saved here.
        /// </summary>
        public void DownloadImage(string url, ref HttpWebRequest httpWebRequest,
            NetworkHelp.DownloadImageCallback imageCallback, bool fromAliOSS = false) {
            if (fromAliOSS) {
                new NetworkHelp().GetImageFromAliOSS(url, ref httpWebRequest, imageCallback);
            }
            else {
                new NetworkHelp().GetImageFromMindMakerServer(url, ref httpWebRequest, imageCallback);
            }
        }




        /// <summary>
        /// Reads the stream into a single array sized by stream.Length, so the stream must support
        /// Length. An empty stream yields a zero-length array. A non-empty path is written even
        /// then, which creates an empty file, while an empty path skips the write. The stream is
        /// closed here, so callers must not use it afterwards.
        /// </summary>
        private byte[] SaveImage(Stream stream, string path) {
            byte[] fileBytes = new byte[0];
            long fileSize = stream.Length;
            if (fileSize > 0) {
                fileBytes = new byte[fileSize];
                stream.Read(fileBytes, 0, (int)fileSize);
            }
            if (!string.IsNullOrEmpty(path)) { File.WriteAllBytes(path, fileBytes); }
            stream.Close();

            return fileBytes;
        }




        #region 云端操作
        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="state">"200"代表成功</param>
        /// <returns></returns>
        public void UploadFileData(User user, UploadDataInfo uploadDataInfo, out DataUploadResult dataUploadResult) {
            // Uploads changed maps and nodes as a gzip stream post. dataUploadResult is created
            // first, so it is assigned even when the method throws. modifyPriority is sent only
            // when it is non-empty. A reply without state raises an exception, and that exception,
            // like every other error here, is logged and rethrown.
            dataUploadResult = new DataUploadResult();

            try {
                List<ServerMapModel> mapModelList = uploadDataInfo.ServerMapModels;
                List<ServerNodeModel> nodeModels = uploadDataInfo.ServerNodeModels;
                string url = _baseUrlStr + "/data/fileSynchronousUpload";
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                attrDic.Add("token", user.token);
                attrDic.Add("tfiles", mapModelList);
                attrDic.Add("tnodes", nodeModels);
                if (!string.IsNullOrEmpty(uploadDataInfo.modifyPriority)) {
                    attrDic.Add("modifyPriority", uploadDataInfo.modifyPriority);
                }

                string result = new NetworkHelp().Post4GZipStream(url, attrDic);
                string state = "";
                string token = "";
                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject
                    <Dictionary<string, string>>(result);
                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }
                else {
                    throw new Exception("服务器数据异常");
                }

                // On state "200" the upload time, user id and email are copied when present. The
                // token is refreshed only when it is non-empty and the user is online. Any other
                // state just marks the upload as failed.
                if (state.Equals("200")) {
                    dataUploadResult.Success = true;
                    if (resultInfo.ContainsKey("uploadTime")) {
                        dataUploadResult.UploadTime = resultInfo["uploadTime"];
                    }

                    //添加用户信息至回调结果中
                    if (resultInfo.ContainsKey("userId")) {
                        dataUploadResult.UserId = resultInfo["userId"];
                    }

                    if (resultInfo.ContainsKey("email")) {
                        dataUploadResult.UserEmail = resultInfo["email"];
                    }

                    if (resultInfo.ContainsKey("token")) {
                        token = resultInfo["token"];
                    }

                    if (!string.IsNullOrEmpty(token) && state.Equals("200") && User.Instance.isOnline)
                        User.Instance.token = token;
                }
                else {
                    dataUploadResult.Success = false;
                }
            }
            catch (Exception ex) {
                Logger.LogException("上传数据至云端时出错！", ex);
                throw ex;
            }
        }




        /// <summary>
        /// 批量上传图片
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public string UploadImageData(User user, List<ImageRecord> imageRecords) {
            // Uploads image binaries through PostImage. Each record becomes a dictionary via
            // Convert2Dictionary, paramDic stays empty, and the token is passed separately. The
            // raw reply is returned, and errors are logged and rethrown.
            try {
                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                NetworkHelp networkHelp = new NetworkHelp();

                List<Dictionary<string, object>> objectList = new List<Dictionary<string, object>>();
                foreach (ImageRecord imageRecord in imageRecords) {
                    Dictionary<string, object> tmpDic = imageRecord.Convert2Dictionary();
                    objectList.Add(tmpDic);
                }

                string uploadUrl = _baseUrlStr + "/file/up";
                return networkHelp.PostImage(user.token, paramDic, objectList, uploadUrl);
            }
            catch (Exception ex) {
                Logger.LogException("上传图片至云端(上传二进制)时出错！", ex);
                throw ex;
            }
        }




        /// <summary>
        /// 传递图片URL进行云端复制
        /// </summary>
        /// <param name="user"></param>
        /// <param name="imageRecords"></param>
        /// <returns></returns>
        public string UploadImageDataWithoutBinary(User user, List<ImageRecord> imageRecords) {
            // Asks the server to copy images by their URLs instead of receiving binaries. The
            // converted records go in data next to the token, and the raw reply is returned.
            // Errors are logged and rethrown.
            try {
                Dictionary<string, object> attrDic = new Dictionary<string, object>();
                string uploadUrl = _baseUrlStr + "/file/copyImages";
                attrDic.Add("token", user.token);
                List<Dictionary<string, object>> mediaList = new List<Dictionary<string, object>>();
                foreach (ImageRecord imageRecord in imageRecords) {
                    Dictionary<string, object> subDic = imageRecord.Convert2Dictionary();
                    mediaList.Add(subDic);
                }

                attrDic.Add("data", mediaList);
                return new NetworkHelp().Post(uploadUrl, attrDic);
            }
            catch (Exception ex) {
                Logger.LogException("上传图片至云端(通过Url云端拷贝图片)时出错!", ex);
                throw ex;
            }
        }
        #endregion



        #region 其他方法
        /// <summary>
        /// 请求版本信息
        /// </summary>
        /// <returns></returns>
        public string GetServerVersion(string channel) {
            // Returns the raw version reply for the windows platform and the given channel, or
            // null when there is none. Parsing is left to the caller.
            try {
                string url = _baseUrlStr + "/edition/getEdition";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("platform", "windows");
                attrDic.Add("channel", channel);
                string result = new NetworkHelp().Post(url, attrDic);

                if (result != null) {
                    return result;
                }
                return null;
            }
            catch (Exception ex) {
                Logger.LogException(this.GetType().FullName, ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    return null;
                }

                throw ex;
            }
        }




        /// <summary>
        /// 发送反馈到服务器
        /// </summary>
        /// <returns></returns>
        public string SendFeedBack2Server(string feedBack, string contactInfo, string applicationName,
            string packageName, string deviceName, string deviceId, string appVersion, string location, string language) {
            // Sends feedback to the address in the FeedbackUrl setting rather than to the service
            // base. It stamps the feedback with the local time as yyyy-MM-dd HH:mm:ss and a fixed
            // product type of Windows. The code field of the reply is returned, or null. There is
            // no try, so network and parse errors reach the caller.
            Dictionary<string, string> attrDic = new Dictionary<string, string>();
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            attrDic.Add("product_name", applicationName);
            attrDic.Add("package_name", packageName);
            attrDic.Add("device_type", deviceName);
            attrDic.Add("comments", feedBack);
            attrDic.Add("comments_date", date);
            attrDic.Add("device_id", deviceId);
            attrDic.Add("product_version", appVersion);
            attrDic.Add("region", location);
            attrDic.Add("product_language", language);
            attrDic.Add("feedback_email", contactInfo);
            attrDic.Add("product_type", "Windows");

            string url = ConfigHelper.GetSetting("FeedbackUrl", "http://203.0.113.21:8080/Statistics_branch/transit/addData");
            string result = new NetworkHelp().Post(url, attrDic);
            Dictionary<string, string> resultDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
            if (resultDic.ContainsKey("code")) {
                return resultDic["code"];
            }

            return null;
        }




        /// <summary>
        /// 请求教师端登录数据
        /// </summary>
        /// <returns></returns>
        public string TeacherLogin(ref string state) {
            // Logs a teacher in at the school endpoint with email and password. The token is
            // returned without being stored, and state is copied when present.
            try {
                string url = _baseUrlStr + "/school/schoolLogin";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("email", User.Instance.Email);
                attrDic.Add("password", User.Instance.Password);
                string result = new NetworkHelp().Post(url, attrDic);

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                if (resultInfo.ContainsKey("state")) {
                    state = resultInfo["state"];
                }

                if (resultInfo.ContainsKey("token")) {
                    return resultInfo["token"];
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException("教师端教师登录时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }

                throw ex;
            }
        }




        /// <summary>
        /// 验证知识库同步权限
        /// </summary>
        /// <returns></returns>
        public string KnowledgeSyncRightVerify() {
            // Checks knowledge-library sync rights for the user's email and returns the raw reply.
            // Any error is logged and returns an empty string.
            try {
                string url = _baseUrlStr + "/user/checkUserSync";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("username", User.Instance.Email);
                return new NetworkHelp().Post(url, attrDic);
            }
            catch (Exception ex) {
                Logger.LogException("验证知识库权限出错！", ex);
                return "";
            }
        }




        /// <summary>
        /// 请求教师端登录数据
        /// </summary>
        /// <returns></returns>
        public string TeacherCheckToken(ref string state) {
            // Token variant of TeacherLogin, on the same endpoint. It reads state and token with
            // indexers, so a reply missing either one throws KeyNotFoundException, which is logged
            // and rethrown. Any state other than "200" returns an empty string.
            try {
                string url = _baseUrlStr + "/school/schoolLogin";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", User.Instance.token);
                string result = new NetworkHelp().Post(url, attrDic);

                Dictionary<string, string> resultInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                state = resultInfo["state"];
                if (state != "200") {
                    return "";
                }

                return resultInfo["token"];
            }
            catch (Exception ex) {
                Logger.LogException("教师端Token登录时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }

                throw ex;
            }
        }




        /// <summary>
        /// 获取学生当前的导图列表
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public DownloadModel GetStudentTfileList(string token, string userid, ref string state) {
            // Lists a student's maps using the given token and userid rather than the session. The
            // reply is parsed as a DownloadModel with nulls ignored and is returned only for state
            // "200"; otherwise the result is null. Exceptions are logged and not rethrown, and the
            // "500" one also sets state.
            try {
                string url = _baseUrlStr + "/school/getStudentTfileList";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", token);
                attrDic.Add("userId", userid);
                string result = new NetworkHelp().Post(url, attrDic);
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                DownloadModel downloadModel = JsonConvert.DeserializeObject<DownloadModel>(result, settings);
                state = downloadModel.state;
                if (state == "200") {
                    return downloadModel;
                }

                return null;
            }
            catch (Exception ex) {
                Logger.LogException("获取学生导图列表时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
            }

            return null;
        }




        /// <summary>
        /// 下载学生的指定导图
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public List<NodeModel> DownloadStudentTfile(string token, string userid, string identifier, ref string state) {
            // Downloads one student map by identifier and, on state "200", converts its tnodes
            // with ToModelList. Every other outcome returns null, and exceptions are not rethrown.
            try {
                string url = _baseUrlStr + "/school/downloadStudentTfile";
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("token", token);
                attrDic.Add("userId", userid);
                attrDic.Add("identifier", identifier);
                string result = new NetworkHelp().Post(url, attrDic);
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                DownloadModel downloadModel = JsonConvert.DeserializeObject<DownloadModel>(result, settings);
                state = downloadModel.state;
                if (state == "200") {
                    return downloadModel.tnodes.ToModelList();
                }
            }
            catch (Exception ex) {
                Logger.LogException("下载学生导图数据时出错！", ex);
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取更新信息
        /// </summary>
        public UpdateInformation GetUpdateInformation(DownloadChannel channel) {
            // Returns update details for the windows platform, sending the channel as its enum
            // name. The reply is deserialized directly, and any error returns null after logging.
            try {
                string url = _baseUrlStr + "/file/getEdition";
                NetworkHelp networkHelp = new NetworkHelp();
                Dictionary<string, string> attrDic = new Dictionary<string, string>();
                attrDic.Add("platform", "windows");
                attrDic.Add("channel", channel.ToString());
                return JsonConvert.DeserializeObject<UpdateInformation>(networkHelp.Post(url, attrDic));
            }
            catch (Exception ex) {
                Logger.LogException("下载学生导图数据时出错！", ex);

                return null;
            }
        }

        /// <summary>
        /// 获取QQ群信息
        /// </summary>
        public QQInfo GetQQInfo() {
            // Reads the group info with a GET and parses the text of the qqGRCodeInfo property as
            // QQInfo. Empty text gives null, and a missing property or any other error is logged
            // and also gives null.
            try {
                string url = _baseUrlStr + "/custom/getQQGRCode";
                string jsonStr = JObject.Parse(new NetworkHelp().Get(url))["qqGRCodeInfo"].ToString();
                return string.IsNullOrEmpty(jsonStr) ? null : JsonConvert.DeserializeObject<QQInfo>(jsonStr);
            }
            catch (Exception ex) {
                Logger.LogException("请求QQ群信息时出错！", ex);
                return null;
            }
        }
        #endregion


        #region 数据回收
        /// <summary>
        /// Progress callback for the file downloads. The gzip download handlers treat progress 100
        /// with a body as completion and pass null models before that. The callback form of
        /// RequestProjectData instead passes a model for any non-empty result.
        /// </summary>
        public delegate void DataDownloadCallBack(double progress, DownloadModel downloadModel,
            DataRequestResult dataRequestResult);

        /// <summary>
        /// Same contract as DataDownloadCallBack, but carries a DataRestoreModel;
        /// RequestUsersCloudDataInfo uses it.
        /// </summary>
        public delegate void DataRestoreDownloadCallBack(double progress,
            DataRestoreModel dataRestoreModel, DataRequestResult dataRequestResult);


        /// <summary>
        /// Lists recycle-bin projects. There is no try, so errors reach the caller. A reply missing
        /// state, or on "200" missing token or datas, throws when that field's text is read.
        /// Non-200 replies return an empty list.
        /// </summary>
        public List<DataRecycleListItemInfo> RequestDataRecycleList() {
            List<DataRecycleListItemInfo> dataRecycleList = new List<DataRecycleListItemInfo>();
            string url = _baseUrlStr + "/recycle/dataRecycleList";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            string result = new NetworkHelp().Post(url, attrDic);
            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (resultInfo["state"]).ToString();
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (resultInfo["token"]).ToString();
                dataRecycleList = JsonConvert.DeserializeObject<List<DataRecycleListItemInfo>>((resultInfo["datas"]).ToString());

                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
            }

            return dataRecycleList;
        }




        /// <summary>
        /// Gzip-stream version of the recycle list for individual files. state is set from every
        /// reply, and the list stays empty unless state is "200". The request reference is local,
        /// so the caller cannot cancel it.
        /// </summary>
        public List<CloudRecycleItem> RequestCloudRecycleList(ref string state) {
            List<CloudRecycleItem> dataRecycleList = new List<CloudRecycleItem>();
            string url = _baseUrlStr + "/recycle/dataFileRecycleGzipList";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);

            NetworkHelp networkHelp = new NetworkHelp();
            HttpWebRequest request = null;
            string result = networkHelp.Request4GZipStream(url, ref request, attrDic);
            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            state = (resultInfo["state"]).ToString();
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (resultInfo["token"]).ToString();
                dataRecycleList = JsonConvert.DeserializeObject<List<CloudRecycleItem>>((resultInfo["datas"]).ToString());

                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
            }

            return dataRecycleList;
        }




        /// <summary>
        /// Downloads recycled files. Both out lists start empty and are replaced only by fields
        /// present on a "200" reply, so a true result can still come with empty lists. Any other
        /// state returns false, and errors propagate.
        /// </summary>
        public bool RequestDataRecycleDownload(List<string> fileIds,
            out List<ServerMapModel> mapModels, out List<ServerNodeModel> nodeModels) {
            mapModels = new List<ServerMapModel>();
            nodeModels = new List<ServerNodeModel>();
            string url = _baseUrlStr + "/recycle/dataRecycleGzipDownload";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            attrDic.Add("tfiles", fileIds);

            NetworkHelp networkHelp = new NetworkHelp();
            HttpWebRequest request = null;
            string result = networkHelp.Request4GZipStream(url, ref request, attrDic);
            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (string)resultInfo["state"];
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                if (resultInfo.Property("tfiles") != null) {
                    string tfiles = (resultInfo["tfiles"]).ToString();
                    mapModels = JsonConvert.DeserializeObject<List<ServerMapModel>>(tfiles);
                }
                if (resultInfo.Property("tnodes") != null) {
                    string tnodes = (resultInfo["tnodes"]).ToString();
                    nodeModels = JsonConvert.DeserializeObject<List<ServerNodeModel>>(tnodes);
                }

                string token = (string)resultInfo["token"];
                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
                return true;
            }

            return false;
        }




        /// <summary>
        /// 将云端数据放入回收站
        /// </summary>
        /// <param name="tfiles">为空则回收整个项目</param>
        /// <returns></returns>
        public bool RecycleCloudData(List<string> tfiles) {
            // Moves items to the cloud recycle bin. A null or empty tfiles list is left out of the
            // request entirely. Returns true only on state "200", refreshing the token when the
            // user is online.
            string url = _baseUrlStr + "/recycle/dataRecycle";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            if (tfiles != null && tfiles.Any()) { attrDic.Add("tfiles", tfiles); }

            string result = new NetworkHelp().Post(url, attrDic);
            if (result == null) { return false; }

            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (string)resultInfo["state"];
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (string)resultInfo["token"];
                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
                return true;
            }

            return false;
        }




        /// <summary>
        /// 在服务器还原在回收站的项目数据
        /// </summary>
        /// <returns></returns>
        public bool RestoreDataRecycle(List<string> tfiles) {
            // Restores recycled files on the server. Returns true only for state "200", and errors
            // are not caught here.
            string url = _baseUrlStr + "/recycle/restoreDataRecycle";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            attrDic.Add("tfiles", tfiles);

            string result = new NetworkHelp().Post(url, attrDic);

            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (string)resultInfo["state"];
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (string)resultInfo["token"];
                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
                return true;
            }

            return false;
        }




        /// <summary>
        /// 删除回收站数据
        /// </summary>
        /// <param name="tfiles"></param>
        /// <returns></returns>
        public bool DeleteRecycle(List<string> tfiles) {
            // Permanently removes recycled files, sent as tfiles. DeleteCloudData and
            // DeleteCloudRecycleData post to the same path but send project ids as tworkspaces.
            string url = _baseUrlStr + "/recycle/deleteRecycle";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            attrDic.Add("tfiles", tfiles);

            string result = new NetworkHelp().Post(url, attrDic);

            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (string)resultInfo["state"];
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (string)resultInfo["token"];
                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;
                return true;
            }

            return false;
        }




        /// <summary>
        /// 在服务器上删除项目数据
        /// </summary>
        /// <param name="tworkspaces"></param>
        /// <returns></returns>
        public bool DeleteCloudData(List<string> tworkspaces) {
            // Posts project identifiers as tworkspaces to the same path DeleteRecycle uses.
            // Returns true only for state "200", refreshing the token when the user is online.
            string url = _baseUrlStr + "/recycle/deleteRecycle";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            attrDic.Add("tworkspaces", tworkspaces);

            string result = new NetworkHelp().Post(url, attrDic);

            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (string)resultInfo["state"];
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (string)resultInfo["token"];
                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;

                return true;
            }

            return false;
        }




        /// <summary>
        /// 永久删除云端数据
        /// </summary>
        /// <param name="tworkspaces"></param>
        /// <returns></returns>
        public bool DeleteCloudRecycleData(List<string> tworkspaces) {
            // Sends the same request as DeleteCloudData.
            string url = _baseUrlStr + "/recycle/deleteRecycle";
            Dictionary<string, object> attrDic = new Dictionary<string, object>();
            attrDic.Add("token", User.Instance.token);
            attrDic.Add("tworkspaces", tworkspaces);

            string result = new NetworkHelp().Post(url, attrDic);

            JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
            string state = (string)resultInfo["state"];
            if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                string token = (string)resultInfo["token"];
                //更新本地Token
                if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) User.Instance.token = token;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Pushes a VIP period bought through a Microsoft account, starting now in local time and
        /// ending at endDate. Nothing is sent unless a token exists and the user is online; in that
        /// case the method returns false. On state "200" it returns true, but it updates the token,
        /// VIP flag, expiry and linked email only when the reply carries a non-empty token. Any
        /// exception returns false.
        /// </summary>
        public bool PushVipByMicrosoft(string endDate, string microsoftAccount) {
            try {
                if (!string.IsNullOrEmpty(User.Instance.token) && User.Instance.isOnline) {
                    string url = _baseUrlStr + "/user/microsoftPushVip";
                    Dictionary<string, object> attrDic = new Dictionary<string, object>();
                    attrDic.Add("token", User.Instance.token);
                    attrDic.Add("startDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    attrDic.Add("endDate", endDate);
                    attrDic.Add("microsoftAccount", microsoftAccount);

                    string result = new NetworkHelp().Post(url, attrDic);
                    if (result == null) { return false; }

                    JObject resultInfo = (JObject)JsonConvert.DeserializeObject(result);
                    string state = (string)resultInfo["state"];
                    if (!string.IsNullOrEmpty(state) && state.Equals("200")) {
                        string token = (string)resultInfo["token"];
                        //更新本地Token
                        if (!string.IsNullOrEmpty(token) && User.Instance.isOnline) {
                            User.Instance.token = token;
                            // Convert.ToBoolean and Convert.ToDateTime turn a missing field into
                            // false and DateTime.MinValue, so the expiry would read 0001-01-01.
                            // Text that fails to parse throws, which returns false.
                            User.Instance.IsVIP = Convert.ToBoolean((string)resultInfo["isVip"]);
                            User.Instance.VIPExpireTime = Convert.ToDateTime((string)resultInfo["timeExpire"]).ToString("yyyy-MM-dd");
                            User.Instance.MicrosoftEmail = microsoftAccount;
                        }
                        return true;
                    }
                }
            }
            catch (Exception) {

                return false;
            }

            return false;
        }


        #endregion


        #region 检测版本更新
        /// <summary>
        /// Downloads a page and re-decodes it by the first charset= found in its text. The text is
        /// encoded back to bytes with the client's encoding, and those bytes are decoded with the
        /// named charset, or as UTF-8 when no charset is found. Any error, such as an unknown
        /// charset name, returns an empty string.
        /// </summary>
        public string GetWebText(string url) {
            string htmlStr = string.Empty;
            try {
                using (WebClient wc = new WebClient()) {
                    using (StreamReader isr = new StreamReader(wc.OpenRead(url), wc.Encoding)) {//以一定编码读取流  
                        string result = isr.ReadToEnd();
                        MatchCollection charSetMatches = Regex.Matches(result, "charset=(.+)");
                        if (charSetMatches.Count > 0) {
                            byte[] encoded_bytes = wc.Encoding.GetBytes(result);//获取字符数组  
                            // The pattern runs to the end of the line, so trailing markup must be
                            // trimmed. For example, charset=utf-8" /> captures utf-8" />, and
                            // trimming space, slash, angle bracket, quote and carriage return from
                            // both ends leaves utf-8.
                            String charSet = charSetMatches[0].Groups[1].ToString().Trim(new char[] { ' ', '/', '>', '\r', '\"' });
                            Encoding.Convert(wc.Encoding, Encoding.GetEncoding(charSet), encoded_bytes);
                            htmlStr = Encoding.GetEncoding(charSet).GetString(encoded_bytes);//从编码后的字节数组获取编码后字符串  
                        }
                        else {
                            byte[] encoded_bytes = wc.Encoding.GetBytes(result);
                            htmlStr = Encoding.UTF8.GetString(encoded_bytes);//以UTF8格式输出  
                        }
                    }
                }
                return htmlStr;
            }
            catch (Exception) {

                return htmlStr;
            }
        }


        /// <summary>
        /// 获取HTML的html
        /// </summary>
        /// <param name="url">HTML地址</param>
        /// <returns></returns>
        public string GetHtmlStr(string url) {
            // Fetches a page as UTF-8 with a 10000 ms timeout. An empty url skips the request, and
            // any error is swallowed; both cases return an empty string.
            string htmlStr = string.Empty;
            try {
                if (!string.IsNullOrEmpty(url)) {
                    System.Net.WebRequest wReq = System.Net.WebRequest.Create(url);
                    wReq.Timeout = 10000;
                    System.Net.WebResponse wResp = wReq.GetResponse();
                    System.IO.Stream wResponseStream = wResp.GetResponseStream();
                    Encoding encoding = Encoding.UTF8; //设置读取HTML时所用编码
                    StreamReader strResponse = new StreamReader(wResponseStream, encoding);
                    htmlStr = strResponse.ReadToEnd();
                    strResponse.Close();
                    wResponseStream.Close();
                    wResp.Close();
                }
            }
            catch (Exception) {
            }
            return htmlStr;
        }
        #endregion
    }
}
