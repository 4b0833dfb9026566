/*
 * Runs one tick of the gateway alive check over the first PdevCount devices, raising each
 * AliveCount.
 */
namespace SyvoRio.lib
{
    public class PowerCoreTrigger : PowerCore
    {
        public static void PcoreDeviceAlive()
        {
            if (PdevCount == 0) return;
            for (int i = 0; i < PdevCount; i++)
            {
                // Known devices get a handshake and go offline after more than 5 ticks without a
                // reply; unknown ones get connect requests while AliveCount stays below 5.
                if ((byte)arrPowerCore[i].dev_Mode > (byte)DEV_MODE.UN_KNOW)
                {
                    SendHandShake(i);
                    if (arrPowerCore[i].AliveCount > 5)
                        arrPowerCore[i].dev_Mode = DEV_MODE.DIS_CONNETC;// OFFLINE
                }
                else
                {
                    if (arrPowerCore[i].AliveCount < 5)
                        ConnectPowerCore(i);
                }


                arrPowerCore[i].AliveCount++;
            }
        }
    }
}
