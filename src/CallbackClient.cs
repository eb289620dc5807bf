/*
 * Empty callback target for the duplex channel; incoming Pong calls do nothing.
 */
using BridgeCommon;

class CallbackClient : IBridgeClientCallback
{
    public void Pong(){}
}
