using System;

namespace SoltaVio
{
    /// <summary>
    /// Several members share a value (maxErrorPerSensor with positionErrorLedInPacket, the two 500
    /// waits, the two 200 counts), so converting such a value back to Set gives an ambiguous name.
    /// </summary>
    public enum Set
    {
        /// <summary>
        /// position error in recieved packet from device usb driver
        /// </summary>
        positionErrorLedInPacket = 3,
        /// <summary>
        /// position overFlow error in recieved packet from device usb driver
        /// </summary>
        positionErrorOverflowInPacket = 4,
        /// <summary>
        /// the size of the header in the sensors packets
        /// </summary>
        sizeOfHeadInPacketMotion = 6,
        /// <summary>
        /// NumberOfMaxGeneralError we Dont expectet to get
        /// </summary>
        maxError = 8,
        /// <summary>
        /// NumberOfMaxError per sensor we dont expectet
        /// </summary>
        maxErrorPerSensor = 3,
        /// <summary>
        /// time in 1/1000 second of device refresh by bootloader
        /// </summary>
        waitingTimeForPacketAraivel = 500,
        /// <summary>
        /// tims of thread thet wait until device valid appide
        /// </summary>
        waitingTimeForBootloader = 500,
        /// <summary>
        /// number of byte packet that in device and need to read bytesnum,cut 3 not use) 
        /// </summary>
        calibrationMatrixPacketSize = 67,
        /// <summary>
        /// data packet size of 51 sensor
        /// </summary>
        packetDataSize = 102,
        /// <summary>
        /// bufferMax size from pc to sensors 
        /// </summary>
        bufferMaxSize = 200,
        /// <summary>
        /// show it in slidingSensors that after 300 good packet the sensors are in conection, not usesd
        /// </summary>
        countPacketToSetSensorSuccess = 200,
        /// <summary>
        /// try reconnect, after thread num of device get up or refresh the device
        /// </summary>
        waitTryConnectAgain = 1000,
        /// <summary>
        /// calenating dll version 1,00
        /// </summary>
        dllVersion = 0x010100,
        /// <summary>
        /// number error packet for exception of bad packet
        /// </summary>
        numberErrorPacketForExeption = 30,
        /// <summary>
        /// numer of packet per success percent goodpacket/error
        /// </summary>
        numberSuccessPackForPercentErr = 1000,
    }

    /// <summary>
    /// Values are powers of two apart from zero, so they can be combined as bit flags.
    /// </summary>
    public enum ApplicationErrorCodes
    {
        NoError = 0,
        DeviceUpdateNotSupported = 1,
        WritingPermmisionError = 2,
        DriverNotFound = 4,
    }
    /// <summary>
    /// Command that we sand to device , next there's a sample of the comManageData.cmd[0]
    /// </summary>
    public enum CMD : byte
    {

        initialisationState = 0x00, //USB board command state initialisation
        sensorFW = 1,
        writeDataToAddress = 0x02,
        readDataFromAddress = 0x03,
        stopSendingData = 0x04,
        startSendingData = 0x05,
        readMicrocontrollerFWRev = 0x06,
        readSensorFWRev = 0x07,
        ledTurnOn = 0x08,
        ledTurnOff = 0x09,

        writeToSingleSensor = 0x10,
        //address of data to write to single sensor
        //data
        writeToFlash = 0x11,//write to flash
        //bulk of data
        readWriteFlash = 0x12,
        //start memory location number (if 1 so the first bulk neded to reed is 52*1-64, 
        //number of bulks to read
        //return whole flash memory
        bootLoaderMode = 0x13,

        /// <summary>
        /// Values from 129 upward are states reported back by the device rather than commands sent
        /// to it.
        /// </summary>
        sensorsInitiallyRecognized = 129,//command state
        sensorsInitiallyFWRecognized = 135,//command state
        sensorsWorkingInHighResolution = 136,//command state
        sensorsWorkingFromSROM = 137,//command state


    }

    /// <summary>
    /// has the device only the lightest without any sensors, depend on the number of bulk , that read on start
        /// device symptom in to states
        /// 1-running from bootloader on device (after writingto flash), then the programm dont send packet 
        ///   to not overload the bootloaeer on device to responsd to the program
        /// 2-bootloader that get the lightest byte 4 first are zero for sending command from start addr of 4096 
        /// </summary>
    public enum DeviceInformationSizes
    {
        numberDevices = 2,
        idUsb = 14,
        idMatrix = 10,
        surfaceVer = 1,
        numOfsegments = 5,
        poNumber = 10,
        poDate = 10,
        manifactureDate = 10,
        customerName = 16,
        notes = 50,
        oldBootloaderSize = 4,
        newBootloaderSize = 50,
        emptyBootloaderSNSize = 6,
        bootloaderSNSize = 10,
        emptyFirmwareSNSize = 6,
        firmwareSNSize = 10,
        /// <summary>
        /// Index of the bulk holding the matrix data and of the one holding the USB data.
        /// </summary>
        MatrixBulkNumber = 1,
        USBBulkNumber = 2,

    }
    /// <summary>
    /// information of state of device
    /// </summary>
    public enum ProcessState
    {
        /// <summary>
        /// this state if not read all for default no device is open
        /// </summary>
        NoDevice = 0,
        /// <summary>
        /// this state if read all but still not send the command to check the app to see stop sending
        /// </summary>
        DeviceReadAndReadyToUpdate = 1,
        /// <summary>
        /// Not use not need withus only update asyc
        /// </summary>
        DeviceReadNoUpdateAvailable = 2,
        /// <summary>
        /// read error
        /// </summary>
        ErrorReadingDevice = 3,
        /// <summary>
        /// problem with creat the backup file on the folder app\save\file.xml
        /// </summary>
        ErrorCreatinBackupFile = 4,
        /// <summary>
        /// write fw or bl to the flash without error but not sure that get to client with refle screen not sure
        /// </summary>
        DeviceUpdateSuccessfully = 5,
        /// <summary>
        /// error with sendCommandAndSizeOnly update
        /// </summary>
        ErrorUpdatingDevice = 6,
        /// <summary>
        /// error from the programmer to the device
        /// </summary>
        ErrorWritingInfoToDevice = 7,
        /// <summary>
        /// sn 400 is in blootLoader
        /// </summary>
        DeviceInBootloader = 8


    }
    public enum ThreadDeviceState
    {
        /// <summary>
        /// normal updating screens
        /// </summary>
        DeviceWorking = 0,
        /// <summary>
        /// in order to read all the device if fater updating bootloader the state need to be working
        /// </summary>
        DeviceAfterBL = 1,
        /// <summary>
        /// in inquiry for serial number and other stuff that 
        /// </summary>
        DeviceAfterRefresh = 2
    }

    /// <summary>
    /// receive to device from pc , the byte is 64
    /// </summary>
    public enum M_T :byte
    {
        /// <summary>
        /// transmite from the device - the command comand controller,from error from device MD show type of error,from ack with data, whit ready mt is 48;
        /// </summary>
        mtFromSensors = 0x30,
        /// <summary>
        /// to device - command  usb driver
        /// </summary>
        mtPcToPic = 0x31,
        /// <summary>
        /// from device - answer state - numberData is allwase zero (command comand controller)
        /// </summary>
        mtPicToPc = 0x32
    }

    /// <summary>
    /// Delegate for update admin mode form triger by the device !!,elboay om
    /// </summary>
    public delegate void SetAdminMode(
    );
}
