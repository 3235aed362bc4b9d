using VComCommon;

namespace realSer
{
    /// <summary>
    /// Library ids the firmware knows (rtcu_uses_library); the serial ports share one.
    /// </summary>
    enum LibraryList : ushort
    {
        RealSerID = 6
    }

    /// <summary>
    /// Results of the open callback, as virtSer and virtMdt return them too.
    /// </summary>
    enum SysCall
    {
        CFG_ERR_NONE = 0,
        CFG_ERR_BUSY = 7,
        CFG_ERR_ID = 8
    }

    /// <summary>
    /// Registers the firmware sets (set_reg), numbered as in PortRegConsts.
    /// </summary>
    enum SerSet
    {
        SER_SET_HANDSHAKING = SerCalls.PortRegConsts.VCOM_REG_HANDSHAKE,
        SER_SET_BAUD = SerCalls.PortRegConsts.VCOM_REG_BAUDRATE,
        SER_SET_DTR_ON = SerCalls.PortRegConsts.VCOM_REG_UART_DTR,
        SER_SET_RTS_ON = SerCalls.PortRegConsts.VCOM_REG_UART_RTS
    }

    /// <summary>
    /// Registers the firmware reads (get_reg), numbered as in PortRegConsts.
    /// </summary>
    enum SerGet
    {
        SER_CTS_STATUS = SerCalls.PortRegConsts.VCOM_REG_UART_CTS,
        SER_CARRIER_STATUS = SerCalls.PortRegConsts.VCOM_REG_UART_DCD,
        SER_DSR_STATUS = SerCalls.PortRegConsts.VCOM_REG_UART_DSR,
        SER_SETTABLE = SerCalls.PortRegConsts.VCOM_REG_UART_TXDONE
    }
}
