/*
 * Holds static helpers used by the controllers. One passes a Fungus message name to every
 * MessageReceived component on a Flowchart's GameObject. The other reports whether the device has
 * any network reachability.
 */
using Fungus;
using UnityEngine;

namespace Utility
{
    /*
     *   便利クラス
     */
    public class Utility
    {

        /*
         *   Fungusのメッセージをflowchartオブジェクトに送る処理
         *     flowchart  : Flowchartオブジェクト
         *     msg        : 送信したいメッセージ
         */

        public static void SendMessageToFlowchart(Flowchart flowchart, string msg)
        {
            // GetComponents returns an empty array when there are no matches, so in that case the
            // message goes nowhere.
            MessageReceived[] component = flowchart.GetComponents<MessageReceived>();

            if (component != null)
            {
                foreach (MessageReceived m in component)
                {
                    m.OnSendFungusMessage(msg);
                }
            }
        }

        /**
        * ネットワークの接続状態を確認する．
        *
        * @param none
        * @return bool
        */
        public static bool hasNetworkConnection()
        {
            // Reachability only says that a route may exist; it does not confirm that a request
            // will succeed.
            return (Application.internetReachability != NetworkReachability.NotReachable);
        }
    }
}
