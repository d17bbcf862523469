/*
 * Builds a Cihaz from the command-line arguments, then makes four calls through IYazarKasa in a
 * fixed order: pair, save header, save departments, send one receipt. Each call's result is
 * printed but never checked, so later calls still run after an earlier one fails. The departments,
 * receipt lines and payments are passed as JSON strings made with Newtonsoft.Json, while the
 * header and the receipt itself are passed as objects.
 */
using System;
using Newtonsoft.Json;
using TelriVo;

namespace Ornek
{
    /// <summary>
    /// Does a point-of-sale program's part: pairs the register, saves the receipt header and two
    /// departments, sends one sale, and prints each result.
    /// Usage: Ornek Ingenico | Ornek Verifone IP PORT | Ornek Verifone SERIALPORT
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Cihaz cihaz = new Cihaz();
            // Matching uses exact, case-sensitive string comparison, so an argument such as
            // "ingenico", or a wrong argument count, falls through to the usage text.
            if (args.Length == 1 && args[0] == "Ingenico")
            {
                cihaz.Marka = Marka.Ingenico;
            }
            else if (args.Length == 3 && args[0] == "Verifone")
            {
                cihaz.Marka = Marka.Verifone;
                cihaz.IpAdresi = args[1];
                // A non-numeric port makes Convert.ToInt32 throw FormatException, which ends the
                // program with an unhandled exception instead of the usage text.
                cihaz.Port = Convert.ToInt32(args[2]);
            }
            else if (args.Length == 2 && args[0] == "Verifone")
            {
                cihaz.Marka = Marka.Verifone;
                cihaz.SerialPort = args[1];
            }
            else
            {
                Console.WriteLine("Kullanim: Ornek Ingenico | Ornek Verifone IP PORT | Ornek Verifone SERIALPORT");
                // Exit code 2 marks bad arguments; a completed run returns 0.
                return 2;
            }

            IYazarKasa kasa = new YazarKasa();
            Console.WriteLine("CihazEslestir: " + kasa.CihazEslestir(cihaz, 0));

            FisBaslik baslik = new FisBaslik { YoneticiSifre = "0000", FirmaAdi1 = "ORNEK MAGAZA", Adres1 = "ATATURK CAD. NO 1", Adres2 = "ANKARA", VD = "CANKAYA", VDNO = "1234567890" };
            Console.WriteLine("FisBaslikKaydet: " + kasa.FisBaslikKaydet(cihaz.Marka, baslik));

            FisGelirGruplari gruplar = new FisGelirGruplari
            {
                YoneticiSifresi = "0000",
                GelirGruplar = new[]
                {
                    new FisGelirGrubu { GelirGrupAdi = "GIDA", KDVOran = 1, Fiyat = 0, FisLimiti = 100000 },
                    new FisGelirGrubu { GelirGrupAdi = "TEMIZLIK", KDVOran = 20, Fiyat = 0, FisLimiti = 100000 }
                }
            };
            Console.WriteLine("FisGelirGrubuKaydet: " + kasa.FisGelirGrubuKaydet(cihaz.Marka, JsonConvert.SerializeObject(gruplar)));

            // Tarih is today's date at midnight and Saat is the current local time.
            Fis fis = new Fis { CihazMarka = cihaz.Marka, Tarih = DateTime.Today, Saat = DateTime.Now };
            fis.FisSatirlari = JsonConvert.SerializeObject(new FisSatirlari
            {
                Satirlar = new[]
                {
                    new FisSatir { Sira = 1, GelirGrupId = 1, UrunAdi = "EKMEK", Adet = 2, Fiyat = 1250 },
                    new FisSatir { Sira = 2, GelirGrupId = 2, UrunAdi = "SABUN", Adet = 1, Fiyat = 4500 }
                }
            });
            // The payments add up to 2000 + 5000 = 7000, the same as the lines' Adet × Fiyat sum
            // of 2 × 1250 + 1 × 4500.
            fis.OdemeSatirlari = JsonConvert.SerializeObject(new OdemeSatirlari
            {
                Satirlar = new[]
                {
                    new OdemeSatir { OdemeTipi = OdemeTip.Nakit, Tutar = 2000 },
                    new OdemeSatir { OdemeTipi = OdemeTip.KrediKarti, Tutar = 5000 }
                }
            });
            Console.WriteLine("FisGonder: " + kasa.FisGonder(fis));
            // Returns 0 whatever the calls answered, so failures show only in the printed text.
            return 0;
        }
    }
}
