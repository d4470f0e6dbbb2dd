"""Stands in for a Modbus TCP device: one unit on 127.0.0.1 at the port given on the command line,
served by pymodbus (Debian's python3-pymodbus), with 100 coils, 100 holding registers and 100 input
registers from address 0; input register i holds i."""
import sys

from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartTcpServer

unit = ModbusSlaveContext(
    co=ModbusSequentialDataBlock(0, [0] * 100),
    hr=ModbusSequentialDataBlock(0, [0] * 100),
    ir=ModbusSequentialDataBlock(0, list(range(100))),
    zero_mode=True,
)
StartTcpServer(context=ModbusServerContext(slaves=unit, single=True), address=("127.0.0.1", int(sys.argv[1])))
