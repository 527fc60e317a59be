// Stand-in for the vendor's library that drives the customer-facing QR display on a serial port.
// The device and its library can't be had here, and this machine has no serial port: each call
// only writes one line to standard output naming the port, its settings, the screen and its values.
using System;

namespace Paytm
{
    public class QrDisplay
    {
        public void displayTxnQr(string mid, string portName, int baudRate, int parity, int dataBits, int stopBits,
            string orderId, string orderAmount, string qrcodeId, string currencySign, int debugMode, string posid)
        {
            Show(portName, baudRate, parity, dataBits, stopBits, "transaction QR",
                "mid=" + mid + " posid=" + posid + " order_id=" + orderId + " order_amount=" + orderAmount +
                " qrcode_id=" + qrcodeId + " currencySign=" + currencySign);
        }

        public void showHomeScreen(string mid, string portName, int baudRate, int parity, int dataBits, int stopBits,
            int debugMode, string posid)
        {
            Show(portName, baudRate, parity, dataBits, stopBits, "home screen", "mid=" + mid + " posid=" + posid);
        }

        public void downloadHomeScreen(string mid, string portName, int baudRate, int parity, int dataBits, int stopBits,
            int debugMode, string posid, string merchantKey)
        {
            Show(portName, baudRate, parity, dataBits, stopBits, "download home screen", "mid=" + mid + " posid=" + posid);
        }

        public void showSuccessScreen(string mid, string portName, int baudRate, int parity, int dataBits, int stopBits,
            string orderId, string orderAmount, string currencySign, int debugMode, string posid)
        {
            Show(portName, baudRate, parity, dataBits, stopBits, "success screen",
                "mid=" + mid + " posid=" + posid + " order_id=" + orderId + " order_amount=" + orderAmount +
                " currencySign=" + currencySign);
        }

        static void Show(string portName, int baudRate, int parity, int dataBits, int stopBits, string screen, string values)
        {
            Console.WriteLine("QrDisplay " + portName + " (baudRate=" + baudRate + " parity=" + parity + " dataBits=" + dataBits +
                " stopBits=" + stopBits + "): " + screen + ": " + values);
        }
    }
}
