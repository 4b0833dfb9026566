/*
 * Wraps one connected gateway, selected by its index into arrPowerCore. It builds the register and
 * detail tables for the device's model from the static libraries and keeps ResponseData in step
 * with the enabled registers by position. It also pushes register setups to the device and routes
 * incoming readings to the matching entry. Construction and SetDeviceRegister both rebuild the
 * tables before anything is sent.
 */
using System;
using System.Collections.Generic;

namespace SyvoRio.lib
{
    public class PowerCoreDevice : PowerCore
    {
        public List<ModbusRegisterData> DeviceRegister = new List<ModbusRegisterData>();
        public tag_ModbusModelLIB ModbusModel;
        public PCoreResponse PCoreRes;
        public int ID;
        public int TotalRegister;
        public int TotalRegisterDetail;
        public List<tag_ModbusRegisterLIB> ModbusRegister = new List<tag_ModbusRegisterLIB>();
        public List<tag_ModbusRegisterDetail> ModbusRegisterDetail = new List<tag_ModbusRegisterDetail>();
        public List<PCoreResponseData> ResponseData = new List<PCoreResponseData>();
        private string tmpSerial = "";

        /// <summary>
        /// Sends a connect request, builds the tables, then asks the device to clear its responses;
        /// a failure while building is only logged, which leaves the tables as far as they got.
        /// </summary>
        public PowerCoreDevice(int PcoreID)
        {
            ID = PcoreID;
            ConnectPowerCore(ID);
            try { SetupModelRegister(); }
            catch (Exception e)
            {
                kStruct.kDebug(DebugType.POWERCORE_STATE, e.ToString());
            }
            PowerCore.sendPCoreData(ID, PowerCoreMSG.CMD_MODBUS_RESPONSE_CLEAR);
        }

        /// <summary>
        /// Picks the model by using PcoreModelID as an index, then keeps that model's library
        /// registers whose Enable is above zero, adding a ResponseData entry at the same position.
        /// Details are attached by RegisterID whatever their Enable value, which is passed on
        /// instead.
        /// </summary>
        void SetupModelRegister()
        {
            TotalRegister = 0; TotalRegisterDetail = 0;
            ModbusModel = PowerCore.ModbusModelLIB[arrPowerCore[ID].PcoreModelID];
            ModbusRegister.Clear();
            ResponseData.Clear();
            for (int i = 0; i < ModbusRegisternum; i++)
            {
                if (PowerCore.ModbusRegisterLIB[i].ModelID == ModbusModel.ID && PowerCore.ModbusRegisterLIB[i].Enable > 0)
                {
                    ModbusRegister.Add(ModbusRegisterLIB[i]);
                    TotalRegister++;
                    ResponseData.Add(new PCoreResponseData(ModbusRegisterLIB[i].ID, ModbusRegisterLIB[i].RegisterAddress,
                        ModbusRegisterLIB[i].RegisterName, ModbusRegisterLIB[i].RegisterSize, ModbusRegisterLIB[i].RequestNum));
                }
            }
            ModbusRegisterDetail.Clear();
            for (int i = 0; i < ModbusRegister.Count; i++)
            {
                for (int k = 0; k < ModbusRegisterDetailLIB.Length; k++)
                {
                    if (ModbusRegister[i].ID == ModbusRegisterDetailLIB[k].RegisterID)
                    {
                        ModbusRegisterDetail.Add(ModbusRegisterDetailLIB[k]);
                        TotalRegisterDetail++;
                        ResponseData[i].AddResponseDetail(ModbusRegisterDetailLIB[k].ByteNum, ModbusRegisterDetailLIB[k].DetailName,
                            ModbusRegisterDetailLIB[k].Enable, ModbusRegisterDetailLIB[k].UnitType, ModbusRegisterDetailLIB[k].DataType,
                            ModbusRegisterDetailLIB[k].Reslution);

                    }
                }
            }
        }

        /// <summary>
        /// Stores the new model, rebuilds the tables and clears the old setup on the device, then
        /// sends one setup record per enabled register with the given slave address; Quantity and
        /// RegisterCount both take RequestNum.
        /// </summary>
        public void SetDeviceRegister(int subModel, byte slvAddress)
        {
            PowerCore.arrPowerCore[ID].PcoreModelID = subModel; // Control Setup
            try { SetupModelRegister(); }
            catch (Exception e)
            {
                kStruct.kDebug(DebugType.POWERCORE_STATE, e.ToString());
            }
            ClearDeviceRegister();
            ModbusRegisterData[] data = new ModbusRegisterData[TotalRegister];
            for (int i = 0; i < TotalRegister; i++)
            {
                data[i] = new ModbusRegisterData();
                data[i].SlaveModel = (ushort)PowerCore.arrPowerCore[ID].PcoreModelID;
                data[i].SlaveAddress = slvAddress;
                data[i].FunctionCode = ModbusRegister[i].FunctionCode;
                data[i].StartAddress = ModbusRegister[i].RegisterAddress;
                data[i].Quantity = ModbusRegister[i].RequestNum;
                data[i].UnitType = ModbusRegister[i].UnitType;
                data[i].DataType = ModbusRegister[i].DataType;
                data[i].Reslution = ModbusRegister[i].Reslution;
                data[i].RegisterCount = ModbusRegister[i].RequestNum;
            }
            PowerCore.sendPCoreData(ID, PowerCoreMSG.CMD_MODBUS_REGISTER_SET, data);
        }

        public void ClearDeviceRegister()
        {
            DeviceRegister.Clear();
            PowerCore.sendPCoreData(ID, PowerCoreMSG.CMD_MODBUS_REGISTER_CLEAR);
        }
        /// <summary>
        /// Marks the device as just heard from by setting AliveCount to 1, and decodes its serial
        /// from the handshake bytes.
        /// </summary>
        public void HandShakeRes()
        {
            PowerCore.arrPowerCore[ID].AliveCount = 1;
            arrPowerCore[ID].serial = kStruct.deCodeString(arrPowerCore[ID].checksum, arrPowerCore[ID].unique);
            if (tmpSerial != arrPowerCore[ID].serial)
            {
                tmpSerial = arrPowerCore[ID].serial;
            }
        }

        /// <summary>
        /// Hands the data to the first register whose address matches; a reading with no match is
        /// dropped.
        /// </summary>
        public void ModbusDataRecive(ModbusDataResponse ResData)
        {
            for (int i = 0; i < TotalRegister; i++)
            {
                if (ResData.RegisterAddress == ResponseData[i].RegisterAddress)
                {
                    ResponseData[i].ReciveData(ResData.Data, ResData.DataCount);
                    break;
                }
            }
        }
    }
}
