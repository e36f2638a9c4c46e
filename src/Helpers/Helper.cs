/*
 * Static utilities: they post log messages through the Telegram bot sendMessage call, wrap the WPF
 * string-picking dialog, average ping round trips to a host, and format bit rates as text. Both
 * SendTgLog overloads end in the same HTTP GET. The exception overload formats the exception's
 * details and hides any failure from its caller. The public static ribbon and assembly fields are
 * null until something assigns them.
 */
using Autodesk.Revit.UI;
using MpLibGeneralRevit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace ElteNo.Helpers
{
    class Helper
    {
        public static MpRibbon mpRibbon = null;
        public static Assembly assembly = null;
        static string tgBotId = "<TELEGRAM_BOT_TOKEN>";
        static string tgChatId = "<TELEGRAM_CHAT_ID>";
        /// <summary>
        /// Adds the program id before the message and the domain, user and machine names after it,
        /// then URL-escapes the text into the query string. The response is not checked, so an HTTP
        /// error status goes unnoticed, while network exceptions reach the caller.
        /// </summary>
        public static async Task SendTgLog(string message)
        {
            string programId = "rbim";
            string mess = $"{programId}::{Environment.NewLine}{message} {Environment.NewLine}{Environment.UserDomainName}:{Environment.UserName}:{Environment.MachineName}";
            string url = $"https://api.telegram.org/bot{tgBotId}/sendMessage?chat_id={tgChatId}&text={Uri.EscapeDataString(mess)}";
            using HttpClient cl = new HttpClient();
            await cl.GetAsync(url);

        }
        /// <summary>
        /// Being async void, this cannot be awaited, and the empty catch swallows send failures. ex
        /// must be non-null, because its fields are read before the try.
        /// </summary>
        public static async void SendTgLog(Exception ex)
        {
            string mess = $"ex.Message={ex.Message}{Environment.NewLine}ex.StackTrace={ex.StackTrace}{Environment.NewLine}ex.InnerException={ex.InnerException}{Environment.NewLine}ex.InnerException?.Message={ex.InnerException?.Message} {Environment.NewLine}{Environment.UserDomainName}:{Environment.UserName}:{Environment.MachineName}";
 
            try
            {
                await SendTgLog(mess);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Duplicates in strs are removed, so each name appears once, and names also found in
        /// checkedStrs start checked. The method returns null when the window sets exitApp or the
        /// dialog throws. Otherwise it returns the checked names in their first-seen order, which
        /// is an empty list when nothing is checked.
        /// </summary>
        public static List<string> SelectStringsByUser(List<string> strs, string title = "PLUGINS.EXAMPLE",
            string buttonText = "Обработать", bool multySelect = true, bool selectAllVisible = true, bool filterVisible = true,
            List<string> checkedStrs = null)
        {

            var items = strs.Distinct().Select(s => new SelectStringWin.StringItem() { Name = s, IsChecked = false }).ToList();
            if (checkedStrs != null && checkedStrs.Count() > 0)
            {
                items.Where(s => checkedStrs.Contains(s.Name)).ToList().ForEach(s => s.IsChecked = true);
            }
            SelectStringWin win = new SelectStringWin(items);
            win.Title = title;
            win.bnSelect.Content = buttonText;
            win.ResizeMode = ResizeMode.CanResize;
            // Only false changes the checkbox; true leaves whatever state the window starts with.
            if (multySelect == false)
            {
                win.cbMultySelect.IsChecked = false;
            }
            if (selectAllVisible == true)
            {
                win.SelectAll.Visibility = Visibility.Visible;
            }
            else
            {
                win.SelectAll.Visibility = Visibility.Hidden;
            }
            if (filterVisible == true)
            {
                win.FilterGrid.Visibility = Visibility.Visible;
            }
            else
            {
                win.FilterGrid.Visibility = Visibility.Hidden;
            }
            try
            {
                win.ShowDialog();
                if (win.exitApp) return null;
                List<string> ret = win.StringItems.Where(s => s.IsChecked).Select(s => s.Name).ToList();
                return ret;
            }
            catch
            {
                return null;
            }
            finally
            {
                // Runs after ShowDialog returns or throws, so the window is closed on every path.
                win.Close();
            }




        }

        /// <summary>
        /// Пингует указанный сервер 
        /// </summary>
        /// <param name="host">Хост техподдержки или сервера для пинга</param>
        /// <returns>Скорость в мс (ping)</returns>
        public static double GetPingTime(string host)
        {
            // There are 30 pings, cycling through 32, 64 and 128 byte payloads, each with a 1000
            // ms timeout, so a host that never answers takes about 30 seconds.
            int[] bufers = new int[] { 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128, 32, 64, 128 };  //размер буфера на пинг
            using Ping pingSender = new Ping();
            List<long> times = new List<long>();
            foreach (int buferSize in bufers)
            {
                byte[] buffer = new byte[buferSize];
                try
                {
                    PingReply reply = pingSender.Send(host, 1000, buffer); //дожидаемся ответа 1 сек (1000 мс) чтобы получить время пинга (для этого и нужны буфера)
                    if (reply.Status == IPStatus.Success)
                    {
                        // Only successful replies are counted; failed statuses and thrown
                        // exceptions are skipped.
                        times.Add(reply.RoundtripTime);
                    }
                }
                catch { }
            }
            // DefaultIfEmpty makes the result 0 when no ping succeeds, instead of Average
            // throwing. For example, replies of 10, 12 and 14 ms give 12.
            return times.DefaultIfEmpty().Average();
        }

        /// <summary>
        /// Получает отформатированный в строке скоростной параметр
        /// </summary>
        /// <param name="uploadSpeed">Число округлённое в бит/с</param>
        /// <returns></returns>
        public static string SpeedToString(double uploadSpeed)
        {
            // Values up to 1000 keep their default formatting. Each step tests for more than 1000
            // but divides by 1024. For example, 1500 becomes 1.46 kбит/сек, and 1,500,000 passes
            // through 1464.84 to 1.43 Mбит/сек. The decimal separator follows the current culture.
            string str = $"{uploadSpeed} бит/сек";

            if (uploadSpeed > 1000)
            {
                uploadSpeed = uploadSpeed / 1024;
                str = (uploadSpeed).ToString("F2") + " kбит/сек";
            }
            if (uploadSpeed > 1000)
            {
                uploadSpeed = uploadSpeed / 1024;
                str = (uploadSpeed).ToString("F2") + " Mбит/сек";
            }
            if (uploadSpeed > 1000)
            {
                uploadSpeed = uploadSpeed / 1024;
                str = (uploadSpeed).ToString("F2") + " Гбит/сек";
            }
            return str;
        }

    }

    
}
