using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using TelriVo;
using Xunit;

// The stand-ins play one register each, in static state, and the code opens MessageBoxes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelriVo.Tests
{
    static class Yardimci
    {
        public const string IngenicoJurnal = "Ingenico_Jurnal.txt";
        public const string VerifoneJurnal = "Verifone_Jurnal.txt";
        public static string VerifoneLog
        {
            get { return Path.Combine("Logs", "ECR_" + DateTime.Today.ToString("yyyyMMdd") + ".log"); }
        }
        public static string Log
        {
            get { return "Log_" + DateTime.Today.ToString("yyyyMMdd") + ".txt"; }
        }

        /// <summary>
        /// The cashier logs out at the Verifone register, which the stand-in keeps in a static field.
        /// </summary>
        public static void KasiyerCikisYap()
        {
            typeof(PCPOSOKC.EcrInterface).GetField("kasiyer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Runs the call while a Forms Timer on this thread closes every open form, so a MessageBox
        /// the code opens is closed by the test. Answers the call's result.
        /// </summary>
        public static T KutulariKapat<T>(Func<T> cagri)
        {
            using (Timer kapatici = new Timer { Interval = 50 })
            {
                kapatici.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
                };
                kapatici.Start();
                return cagri();
            }
        }

        /// <summary>
        /// Runs the call and answers what it appended to the file.
        /// </summary>
        public static string Eklenen(string dosya, Action cagri)
        {
            int once = File.Exists(dosya) ? File.ReadAllBytes(dosya).Length : 0;
            cagri();
            if (!File.Exists(dosya)) return "";
            byte[] veri = File.ReadAllBytes(dosya);
            return Encoding.UTF8.GetString(veri, once, veri.Length - once);
        }

        public static FisSatir Satir(int gelirGrupId, string urunAdi, int adet, int fiyat)
        {
            return new FisSatir { Sira = 1, GelirGrupId = gelirGrupId, UrunAdi = urunAdi, Adet = adet, Fiyat = fiyat };
        }

        public static OdemeSatir Odeme(OdemeTip tip, int tutar)
        {
            return new OdemeSatir { OdemeTipi = tip, Tutar = tutar };
        }

        public static Fis Fis(Marka marka, FisSatir[] satirlar, params OdemeSatir[] odemeler)
        {
            return new Fis
            {
                CihazMarka = marka,
                FisSatirlari = JsonConvert.SerializeObject(new FisSatirlari { Satirlar = satirlar }),
                OdemeSatirlari = JsonConvert.SerializeObject(new OdemeSatirlari { Satirlar = odemeler })
            };
        }

        public static string GelirGruplari(string sifre, params FisGelirGrubu[] gruplar)
        {
            return JsonConvert.SerializeObject(new FisGelirGruplari { YoneticiSifresi = sifre, GelirGruplar = gruplar });
        }
    }
}
