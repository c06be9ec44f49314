/*
 * Implements the auth, traceability and output-current features for one device type on top of
 * DeviceFeatures, storing every field in blocks of the inherited memory object. Each accessor
 * finds a register with ContainsAddress and GetRegister, edits bytes of that Block and commits it
 * with SetMemory; none of the writers refresh the CRC, so the stored CRC only changes when
 * UpdateCrc runs. The current feature converts between a PWM pulse-width register and a milliamp
 * value along a straight line fixed by two calibration tick values and the constructor's 100–420
 * range. A CRC over blocks 0–5 and 0xF8, plus a backup range 0x20–0x25 with its own CRC, supports
 * validation and restoring blocks 3–5. A missing register makes some readers return 0 or null and
 * makes others throw Memory.EXCEPTION_NO_REGISTER_AVAILABLE.
 */
using mset.NSDevice.NSAuth;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSFeatures.NSAocV1;
using mset.NSFeatures.NSTraceability;
using mset.NSTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mset.NSDevice.NSConcrateDevice.NC10120143V1
{
  /// <summary>
  /// Field values live in the inherited memory; the only own state is the current range below, so
  /// each call rereads registers and no result is cached between calls.
  /// </summary>
  internal class NC10120143V1Feature : DeviceFeatures, IAuth, ITraceability, IAocV1
  {
    /// <summary>
    /// Auth keys are two bytes, one from each of two register positions; SetAuthKey ignores arrays
    /// of any other length.
    /// </summary>
    private const int authLength = 2;
    /// <summary>
    /// Reported as the number of auth levels, and GetFeatureLockLevel returns this plus one, that
    /// is 2, for any feature other than AocV1.
    /// </summary>
    private const int authLevels = 1;
    private readonly int iMin;
    private readonly int iMax;

    /// <summary>
    /// Fixes the current range to 100–420, which GetAOCCurrent and SetAOCCurrent map the
    /// calibration ticks onto and GetAOCMinCurrent and GetAOCMaxCurrent report.
    /// </summary>
    public NC10120143V1Feature(Device baseDev)
        : base(baseDev)
    {
      //level 1 values
      iMin = 100;
      iMax = 420;
    }

    public string GetBatchNumber()
    {
      // Yields "0" when the lot register is absent, because ReadLOTNumber returns 0 then.
      return ReadLOTNumber().ToString();
    }

    public string GetSerialNumber()
    {
      return ReadSerialNumber().ToString();
    }

    /// <summary>
    /// Assembles up to 28 bits: the high nibble of byte 0 gives bits 0–3, then bytes 1, 2 and 3
    /// give bits 4–11, 12–19 and 20–27. Example: bytes 0x70, 0x56, 0x34, 0x12 give 0x1234567.
    /// Returns 0 if the register is absent.
    /// </summary>
    public int ReadLOTNumber()
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.LOT_NUMBER_B0_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.LOT_NUMBER_B0_ADDR);
        int lot = register.GetByte(0) >> 4 |
        (register.GetByte(1) & 0xFF) << 4 |
        (register.GetByte(2) & 0xFF) << 12 |
        (register.GetByte(3) & 0xFF) << 20;
        return lot;
      }
      return 0;
    }

    /// <summary>
    /// Inverse of ReadLOTNumber: lot &gt;&gt; 4, &gt;&gt; 12 and &gt;&gt; 20 fill bytes 1–3 through
    /// byte casts. Example: 0x1234567 stores nibble 7 in byte 0, then 0x56, 0x34 and 0x12; bits
    /// above 27 are lost. Does nothing if the register is absent.
    /// </summary>
    public void WriteLOTNumber(int lot)
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.LOT_NUMBER_B0_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.LOT_NUMBER_B0_ADDR);
        int b = register.GetByte(NC10120143V1Addresses.LOT_NUMBER_B0_OFFSET);
        // The byte read at LOT_NUMBER_B0_OFFSET keeps only the bits in SERIAL_NUMBER_B2_MSK before
        // lot bits 0–3 are ORed into its high nibble, and the result is stored at index 0.
        b &= NC10120143V1Addresses.SERIAL_NUMBER_B2_MSK;
        b |= (lot & 0x0F) << 4;
        register.SetByte((byte)b, 0);
        register.SetByte((byte)(lot >> 4), 1);
        register.SetByte((byte)(lot >> 12), 2);
        register.SetByte((byte)(lot >> 20), 3);
        // SetMemory is what commits the edited block; the CRC is not updated here.
        memory.SetMemory(register);
      }
    }

    /// <summary>
    /// Joins two registers: offsets B0 and B1 of the B0 register give bits 0–7 and 8–15, and the
    /// masked byte of the B2 register is shifted to bit 16 and up. Example: 0x12, 0x34 and a masked
    /// 0x7 give 0x73412. Both registers must exist, otherwise 0 is returned.
    /// </summary>
    public int ReadSerialNumber()
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.SERIAL_NUMBER_B2_ADDR) &&
        memory.ContainsAddress(NC10120143V1Addresses.SERIAL_NUMBER_B0_ADDR))
      {
        Block regB2 = memory.GetRegister(NC10120143V1Addresses.SERIAL_NUMBER_B2_ADDR);
        Block regB0 = memory.GetRegister(NC10120143V1Addresses.SERIAL_NUMBER_B0_ADDR);

        int serial =
        regB0.GetByte(NC10120143V1Addresses.SERIAL_NUMBER_B0_OFFSET) & 0xFF |
        (regB0.GetByte(NC10120143V1Addresses.SERIAL_NUMBER_B1_OFFSET) & 0xFF) << 8 |
        ((regB2.GetByte(NC10120143V1Addresses.SERIAL_NUMBER_B2_OFFSET) & NC10120143V1Addresses.SERIAL_NUMBER_B2_MSK) << 16);

        return serial;
      }
      return 0;
    }

    public void WriteSerialNumber(int serial)
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.SERIAL_NUMBER_B2_ADDR) &&
        memory.ContainsAddress(NC10120143V1Addresses.SERIAL_NUMBER_B0_ADDR))
      {
        Block regB2 = memory.GetRegister(NC10120143V1Addresses.SERIAL_NUMBER_B2_ADDR);
        Block regB0 = memory.GetRegister(NC10120143V1Addresses.SERIAL_NUMBER_B0_ADDR);

        // Byte 0 of regB2 is shared: its masked bits are kept, and serial bits 16–19 are ORed into
        // its low nibble. Example: 0x5ABCD writes nibble 0x5 there, 0xAB to regB0 offset 3 and
        // 0xCD to offset 2. Bits above 19 are dropped.
        int b = regB2.GetByte(NC10120143V1Addresses.SERIAL_NUMBER_B2_OFFSET);
        b &= NC10120143V1Addresses.LOT_NUMBER_B0_MSK;
        b |= (serial >> 16) & 0x0F;
        regB2.SetByte((byte)(b & 0xFF), 0);
        regB0.SetByte((byte)(serial >> 8 & 0xFF), 3);
        regB0.SetByte((byte)(serial & 0xFF), 2);
        memory.SetMemory(regB2);
        memory.SetMemory(regB0);
      }
    }

    public int GetAuthLevelsCount()
    {
      return authLevels;
    }

    public int GetKeyLength()
    {
      return authLength;
    }

    /// <summary>
    /// Returns true as soon as any key byte is nonzero; exceptions from GetAuthKey for an unknown
    /// level or a missing register pass through.
    /// </summary>
    public bool IsKeyLevelPresent(int level)
    {
      var key = GetAuthKey(level);
      foreach (var b in key)
        if (b > 0) return true;
      return false;
    }

    /// <summary>
    /// Maps level 1, 2 or 3 to two address/offset pairs and reads one byte from each. Any other
    /// level throws, and a missing register throws Memory.EXCEPTION_NO_REGISTER_AVAILABLE, so a
    /// returned array always has exactly two bytes.
    /// </summary>
    public byte[] GetAuthKey(int level)
    {
      byte b0 = 0;
      byte b1 = 0;

      int addrB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_ADDR;
      int offsB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
      int addrB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_ADDR;
      int offsB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_OFFSET;

      // Every path either reassigns all four values or throws, so the level-1 values assigned
      // above are never used as such.
      switch (level)
      {
        case 1:
          addrB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_ADDR;
          offsB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
          addrB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_ADDR;
          offsB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
          break;

        case 2:
          addrB0 = NC10120143V1Addresses.AUTH_LEVEL_2_B0_ADDR;
          offsB0 = NC10120143V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
          addrB1 = NC10120143V1Addresses.AUTH_LEVEL_2_B1_ADDR;
          offsB1 = NC10120143V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
          break;

        case 3:
          addrB0 = NC10120143V1Addresses.AUTH_LEVEL_3_B0_ADDR;
          offsB0 = NC10120143V1Addresses.AUTH_LEVEL_3_B0_OFFSET;
          addrB1 = NC10120143V1Addresses.AUTH_LEVEL_3_B1_ADDR;
          offsB1 = NC10120143V1Addresses.AUTH_LEVEL_3_B1_OFFSET;
          break;

        default:
          throw (new Exception("Nie prawidłowy poziom zabezpieczeń [" + level + "]"));
      }

      if (memory.ContainsAddress(addrB0))
      {
        Block regB0 = memory.GetRegister(addrB0);
        b0 = (byte)(regB0.GetByte(offsB0) & 0xFF);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }

      if (memory.ContainsAddress(addrB1))
      {
        Block regB1 = memory.GetRegister(addrB1);
        b1 = (byte)(regB1.GetByte(offsB1) & 0xFF);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }

      return new byte[] { b0, b1 };
    }

    /// <summary>
    /// Returns without writing when code is not exactly two bytes long; the level is resolved the
    /// same way as in GetAuthKey.
    /// </summary>
    public void SetAuthKey(int level, byte[] code)
    {
      if (code.Length != authLength) return;

      Block regB0 = null;
      Block regB1 = null;

      int addrB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_ADDR;
      int offsB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
      int addrB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_ADDR;
      int offsB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_OFFSET;

      switch (level)
      {
        case 1:
          addrB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_ADDR;
          offsB0 = NC10120143V1Addresses.AUTH_LEVEL_1_B0_OFFSET;
          addrB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_ADDR;
          offsB1 = NC10120143V1Addresses.AUTH_LEVEL_1_B1_OFFSET;
          break;

        case 2:
          addrB0 = NC10120143V1Addresses.AUTH_LEVEL_2_B0_ADDR;
          offsB0 = NC10120143V1Addresses.AUTH_LEVEL_2_B0_OFFSET;
          addrB1 = NC10120143V1Addresses.AUTH_LEVEL_2_B1_ADDR;
          offsB1 = NC10120143V1Addresses.AUTH_LEVEL_2_B1_OFFSET;
          break;

        case 3:
          addrB0 = NC10120143V1Addresses.AUTH_LEVEL_3_B0_ADDR;
          offsB0 = NC10120143V1Addresses.AUTH_LEVEL_3_B0_OFFSET;
          addrB1 = NC10120143V1Addresses.AUTH_LEVEL_3_B1_ADDR;
          offsB1 = NC10120143V1Addresses.AUTH_LEVEL_3_B1_OFFSET;
          break;

        default:
          throw (new Exception("Nie prawidłowy poziom zabezpieczeń [" + level + "]"));
      }

      // Both registers are looked up before any byte is set, so a missing register throws before
      // either block is modified.
      if (memory.ContainsAddress(addrB0))
      {
        regB0 = memory.GetRegister(addrB0);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }

      if (memory.ContainsAddress(addrB1))
      {
        regB1 = memory.GetRegister(addrB1);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }

      // code[0] goes to the B0 position and code[1] to B1; both blocks are committed and the CRC
      // is left unchanged.
      regB0.SetByte(code[0], offsB0);
      regB1.SetByte(code[1], offsB1);

      memory.SetMemory(regB0);
      memory.SetMemory(regB1);
    }

    /// <summary>
    /// For AocV1, returns the bits of the bit-field byte selected by AOC_AUTH_LEVEL_MSK, unshifted,
    /// and throws if that register is absent. Any other name gets GetAuthLevelsCount() + 1, which
    /// is 2.
    /// </summary>
    public int GetFeatureLockLevel(string featureClassName)
    {
      switch (featureClassName)
      {
        case "AocV1":
          if (memory.ContainsAddress(NC10120143V1Addresses.AOC_AUTH_LEVEL_ADDR))
          {
            Block reg = memory.GetRegister(NC10120143V1Addresses.AOC_AUTH_LEVEL_ADDR);
            byte b = reg.GetByte(NC10120143V1Addresses.AOC_AUTH_LEVEL_OFFSET);
            b &= (byte)NC10120143V1Addresses.AOC_AUTH_LEVEL_MSK;
            return b;
          }
          throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }
      return GetAuthLevelsCount() + 1;
    }

    /// <summary>
    /// Read-modify-write of the AocV1 lock bits: bits outside AOC_AUTH_LEVEL_MSK are kept, and
    /// level is masked before being ORed in, so out-of-range levels are truncated. Other feature
    /// names return without effect; only a missing register for AocV1 reaches the throw.
    /// </summary>
    public void SetFeatureLockLevel(string featureClassName, int level)
    {
      switch (featureClassName)
      {
        case "AocV1":
          if (memory.ContainsAddress(NC10120143V1Addresses.AOC_AUTH_LEVEL_ADDR))
          {
            Block reg = memory.GetRegister(NC10120143V1Addresses.AOC_AUTH_LEVEL_ADDR);
            byte b = reg.GetByte(NC10120143V1Addresses.AOC_AUTH_LEVEL_OFFSET);
            b &= (byte)~NC10120143V1Addresses.AOC_AUTH_LEVEL_MSK;
            b |= (byte)((byte)level & NC10120143V1Addresses.AOC_AUTH_LEVEL_MSK);
            reg.SetByte(b, NC10120143V1Addresses.AOC_AUTH_LEVEL_OFFSET);
            memory.SetMemory(reg);
            return;
          }
          break;
        default:
          return;
      }
      throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
    }

    /// <summary>
    /// Reports address, offset and mask as 0 for every level.
    /// </summary>
    public void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask)
    {
      address = 0;
      offset = 0;
      mask = 0;
    }

    /// <summary>
    /// Here, initialized means only that the three registers the current conversion reads are
    /// present in memory; their contents are not checked.
    /// </summary>
    public bool IsAOCInitialized()
    {
      return memory.ContainsAddress(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR)
             && memory.ContainsAddress(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR)
             && memory.ContainsAddress(NC10120143V1Addresses.PWM1_CONTROL_ADDR);
    }

    public bool IsAOCEnable()
    {
      return true;
    }

    /// <summary>
    /// Maps the pulse width linearly so that calMin ticks give iMin and calMax ticks give iMax,
    /// then mirrors the result within the range, so more ticks mean less current. Example: calMin
    /// 1000, calMax 2600: a = 320/1600 = 0.2 and b = 420 - 520 = -100; pulse 1800 gives 260,
    /// returned as 520 - 260 = 260; pulse 1000 gives 100, returned as 420. Returns 0 when calMax is
    /// not above calMin.
    /// </summary>
    public int GetAOCCurrent()
    {
      int pwm1PulseW = ReadPwm1PulseW();
      int calMaxCurrentTicks = ReadCalMaxCurrentTicks();
      int calMinCurrentTicks = ReadCalMinCurrentTicks();
      int diff = calMaxCurrentTicks - calMinCurrentTicks;

      if (diff > 0)
      {
        //y=ax+b - równanie funkcji liniowej (linii prostej)
        double a = (double)(iMax - iMin) / (double)diff;
        double b = iMax - calMaxCurrentTicks * a;
        int result = (int)Math.Round(a * pwm1PulseW + b);
        return iMax + iMin - result;
      }
      return 0;
    }

    /// <summary>
    /// Inverse of GetAOCCurrent: mirrors the value, clamps it to 100–420, then solves a·pulse + b =
    /// value. Example with calMin 1000 and calMax 2600: 300 mirrors to 220, and (220 + 100) / 0.2 =
    /// 1600, which GetAOCCurrent reads back as 300. Requests outside the range end up at the nearer
    /// limit. When the calibration span is not positive, nothing is written, yet MemoryChangedEvent
    /// is still published.
    /// </summary>
    public void SetAOCCurrent(int value)
    {
      value = iMax + iMin - value;

      if (value < iMin) { value = iMin; };
      if (value > iMax) { value = iMax; };

      int calMaxCurrentTicks = ReadCalMaxCurrentTicks();
      int calMinCurrentTicks = ReadCalMinCurrentTicks();
      int diff = calMaxCurrentTicks - calMinCurrentTicks;

      if (diff > 0)
      {
        //y=ax+b - równanie funkcji liniowej (linii prostej)
        double a = (double)(iMax - iMin) / diff;
        double b = (double)(iMax) - (double)calMaxCurrentTicks * a;

        //znane są wartości pomiarów tylko trzeba określić b,
        //które odpowiada za nieliniowośc obszaru pracy

        int pwm1PulseW = (int)Math.Round((value - b) / a);
        WritePwm1PulseW(pwm1PulseW);
      }

      Ea.GetEvent<MemoryChangedEvent>().Publish(memory);
    }

    public int GetAOCMinCurrent()
    {
      return iMin;
    }

    public int GetAOCMaxCurrent()
    {
      return iMax;
    }

    public string GetAOCUnit()
    {
      return "mA";
    }

    /// <summary>
    /// The pulse width is 15 bits: byte 2 is the low byte, and byte 3 without its top bit is the
    /// high byte. Example: bytes 0x34 and 0x92 read as 0x1234. Returns 0 if the register is absent.
    /// </summary>
    public int ReadPwm1PulseW()
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.PWM1_CONTROL_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.PWM1_CONTROL_ADDR);
        byte lByte = register.GetByte(2);
        byte hByte = (byte)(register.GetByte(3) & 127);
        int pwm1PulseW = hByte << 8 | lByte;
        return pwm1PulseW;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Splits the value into byte 2 and the low seven bits of byte 3, and always sets the top bit
    /// of byte 3; bit 15 and above are dropped. Example: 0x1234 writes 0x34 and 0x92. Throws if the
    /// register is absent.
    /// </summary>
    public void WritePwm1PulseW(int iMax)
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.PWM1_CONTROL_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.PWM1_CONTROL_ADDR);
        byte lByte = (byte)(iMax & 255);
        byte hByte = (byte)((iMax >> 8) & 127 | 128);
        register.SetByte(lByte, 2);
        register.SetByte(hByte, 3);
        memory.SetMemory(register);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }
    }

    /// <summary>
    /// Little-endian 16-bit value from the B0 (low) and B1 (high) offsets of one register, so 0x34
    /// and 0x12 give 0x1234 = 4660. It throws rather than returning 0 when the register is absent,
    /// which also makes both current methods throw.
    /// </summary>
    public int ReadCalMinCurrentTicks()
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
        int data = ((register.GetByte(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) |
          (register.GetByte(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET) & 0xFF);
        return data;
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }
    }

    /// <summary>
    /// Stores the low 16 bits of data in the same byte order; higher bits are discarded.
    /// </summary>
    public void WriteCalMinCurrentTicks(int data)
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR);
        register.SetByte((byte)(data >> 8 & 255), NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B1_OFFSET);
        register.SetByte((byte)(data & 255), NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_OFFSET);
        memory.SetMemory(register);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }
    }

    /// <summary>
    /// Same layout and failure rule as ReadCalMinCurrentTicks, using the CAL_MAX offsets; the
    /// current conversion needs this value above the minimum.
    /// </summary>
    public int ReadCalMaxCurrentTicks()
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
        int data = ((register.GetByte(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET) << 8) & 0xFF00) |
          (register.GetByte(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET) & 0xFF);
        return data;
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }
    }

    public void WriteCalMaxCurrentTicks(int data)
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR);
        register.SetByte((byte)((data >> 8) & 0xFF), NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B1_OFFSET);
        register.SetByte((byte)(data & 0xFF), NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_OFFSET);
        memory.SetMemory(register);
      }
      else
      {
        throw (Memory.EXCEPTION_NO_REGISTER_AVAILABLE);
      }
    }

    /// <summary>
    /// Recomputes the CRC8 over GetDataForCrc and stores it; none of the setters here call it, so
    /// it has to run after covered blocks change for CRCValid to pass.
    /// </summary>
    public override void UpdateCrc()
    {
      WriteCRC(Crc8.ComputeChecksum(GetDataForCrc()));
    }

    public override Block GetCrcBlock()
    {
      return memory.GetRegister(NC10120143V1Addresses.CRC_ADDR);
    }

    /// <summary>
    /// Covers blocks 0 through 5 and 248 (0xF8), seven addresses in that order; GetDataForCrc keeps
    /// this order, so reordering changes the checksum.
    /// </summary>
    public override List<int> GetCrcRequiredDataAdresses()
    {
      var data = new List<int>();
      for (int i = 0; i <= 5; ++i)
      {
        data.Add(i);
      }
      data.Add(248);
      return data;
    }

    /// <summary>
    /// Concatenates BlockSize bytes from each listed block and leaves out the CRC byte when it
    /// reaches the CRC register, so the stored CRC does not feed its own calculation. Example: with
    /// four-byte blocks and the CRC register among the seven, 27 bytes result. Returns null as soon
    /// as one block is absent.
    /// </summary>
    public override byte[] GetDataForCrc()
    {
      List<byte> result = new List<byte>();

      var vals = GetCrcRequiredDataAdresses();

      foreach (var b in vals)
      {
        // The addresses are cast to byte; all listed values, 0–5 and 248, fit.
        var addr = (byte)b;
        if (memory.ContainsAddress(addr))
        {
          var block = memory.GetRegister(addr);

          for (int i = 0; i < memory.BlockSize; i++)
          {
            if (addr == NC10120143V1Addresses.CRC_ADDR)
            {
              if (i == NC10120143V1Addresses.CRC_OFFSET)
              {
                continue;
              }
              else
              {
                result.Add(block.GetByte(i));
              }
            }
            else
            {
              result.Add(block.GetByte(i));
            }
          }
        }
        else
        {
          return null;
        }
      }

      return result.ToArray();
    }

    /// <summary>
    /// Same scheme over the backup blocks 0x20–0x25, omitting the backup CRC byte; returns null if
    /// any backup block is absent.
    /// </summary>
    public override byte[] GetBackupDataForCrc()
    {
      List<byte> result = new List<byte>();

      var vals = GetBackupDataAdresses();

      foreach (var b in vals)
      {
        var addr = (byte)b;
        if (memory.ContainsAddress(addr))
        {
          var block = memory.GetRegister(addr);

          for (int i = 0; i < memory.BlockSize; i++)
          {
            if (addr == NC10120143V1Addresses.BACKUP_CRC_ADDR)
            {
              if (i == NC10120143V1Addresses.BACKUP_CRC_OFFSET)
              {
                continue;
              }
              else
              {
                result.Add(block.GetByte(i));
              }
            }
            else
            {
              result.Add(block.GetByte(i));
            }

          }
        }
        else
        {
          return null;
        }
      }

      return result.ToArray();
    }

    protected override byte GetCrc(out bool valid, bool backup = false)
    {
      return ReadCRC(out valid, backup);
    }

    public override bool CRCValid()
    {
      return CRCValid(GetDataForCrc());
    }

    /// <summary>
    /// Returns false for null data or when the chosen CRC register is absent; otherwise CrcChecker
    /// compares the stored byte with the data.
    /// </summary>
    public override bool CRCValid(byte[] data, bool backup = false)
    {
      if (data is null) return false;
      var crc = GetCrc(out bool valid, backup);
      if (data is null || valid == false)
      {
        return false;
      }

      return CrcChecker.CheckCrc(GetCrc(out valid, backup), data);
    }

    public override void GetCRCLocalization(out int blockAddres, out int bytePosition)
    {
      blockAddres = NC10120143V1Addresses.CRC_ADDR;
      bytePosition = NC10120143V1Addresses.CRC_OFFSET;
    }

    /// <summary>
    /// backup selects the main or the backup CRC position; valid is false and 0 is returned when
    /// the needed register is absent.
    /// </summary>
    internal byte ReadCRC(out bool valid, bool backup = false)
    {
      if (backup == false)
      {
        if (memory.ContainsAddress(NC10120143V1Addresses.CRC_ADDR))
        {
          valid = true;
          return memory.GetRegister(NC10120143V1Addresses.CRC_ADDR).GetByte(NC10120143V1Addresses.CRC_OFFSET);
        }
        else
        {
          valid = false;
          return 0;
        }
      }
      else
      {
        if (HasBackup() == false)
        {
          valid = false;
          return 0;
        }
        else if (memory.ContainsAddress(NC10120143V1Addresses.BACKUP_CRC_ADDR))
        {
          valid = true;
          return memory.GetRegister(NC10120143V1Addresses.BACKUP_CRC_ADDR).GetByte(NC10120143V1Addresses.BACKUP_CRC_OFFSET);
        }
        else
        {
          valid = false;
          return 0;
        }
      }

    }

    /// <summary>
    /// Does nothing if the CRC register is absent.
    /// </summary>
    internal void WriteCRC(byte crc)
    {
      if (memory.ContainsAddress(NC10120143V1Addresses.CRC_ADDR))
      {
        Block register = memory.GetRegister(NC10120143V1Addresses.CRC_ADDR);
        register.SetByte(crc, NC10120143V1Addresses.CRC_OFFSET);
        memory.SetMemory(register);
      }
    }

    /// <summary>
    /// Loads fixed contents for a simulated device: block 0xF8, backup blocks 0x20–0x25 and main
    /// blocks 0x00–0x05, each main block equal to the backup block 0x20 higher. UpdateCrc runs last
    /// because GetDataForCrc needs blocks 0–5 and 0xF8 present; the event is then published with
    /// null.
    /// </summary>
    public override void FillVirtualDevice()
    {
      memory.SetMemory(new Block(0xF8, new byte[] { 0x40, 0x06, 0x65, 0x85 }));
      memory.SetMemory(new Block(0x25, new byte[] { 0x00, 0x00, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x24, new byte[] { 0x00, 0x00, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x23, new byte[] { 0x00, 0x00, 0x5A, 0x05 }));
      memory.SetMemory(new Block(0x22, new byte[] { 0x46, 0x02, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x21, new byte[] { 0x00, 0x00, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x20, new byte[] { 0xE1, 0x79, 0x4D, 0x13 }));

      memory.SetMemory(new Block(0x05, new byte[] { 0x00, 0x00, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x04, new byte[] { 0x00, 0x00, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x03, new byte[] { 0x00, 0x00, 0x5A, 0x05 }));
      memory.SetMemory(new Block(0x02, new byte[] { 0x46, 0x02, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x01, new byte[] { 0x00, 0x00, 0x00, 0x00 }));
      memory.SetMemory(new Block(0x00, new byte[] { 0xE1, 0x79, 0x4D, 0x13 }));

      UpdateCrc();
      //Event
      this.Ea.GetEvent<MemoryChangedEvent>().Publish(null);
    }

    /// <summary>
    /// IAuth and IAocV1 can be protected; ITraceability and unknown interface names cannot.
    /// </summary>
    public override bool IsFeatureProtectable(FeatureBase feature)
    {
      switch (feature.InterfaceName)
      {
        case "IAuth":
          return true;
        case "ITraceability":
          return false;
        case "IAocV1":
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Lists the blocks a feature needs loaded before reading; unknown interface names get an empty
    /// list.
    /// </summary>
    public override List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature)
    {
      switch (feature.InterfaceName)
      {
        case "IAuth":
          return new List<int>() {
            NC10120143V1Addresses.BIT_FIELD_ADDR,
            NC10120143V1Addresses.AUTH_LEVEL_1_B0_ADDR,
            NC10120143V1Addresses.AUTH_LEVEL_3_B0_ADDR };
        case "ITraceability":
          return new List<int>() {
            NC10120143V1Addresses.LOT_NUMBER_B0_ADDR,
            NC10120143V1Addresses.SERIAL_NUMBER_B0_ADDR
          };
        case "IAocV1":
          return new List<int>() {
            NC10120143V1Addresses.CAL_MIN_CURRENT_TICKS_B0_ADDR,
            NC10120143V1Addresses.CAL_MAX_CURRENT_TICKS_B0_ADDR,
            NC10120143V1Addresses.PWM1_CONTROL_ADDR
          };
      }
      return new List<int>();
    }

    /// <summary>
    /// Writing the current needs only the PWM register, while reading it also needs both
    /// calibration registers.
    /// </summary>
    public override List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature)
    {
      switch (feature.InterfaceName)
      {
        case "IAuth":
          return new List<int>() {
            NC10120143V1Addresses.BIT_FIELD_ADDR,
            NC10120143V1Addresses.AUTH_LEVEL_1_B0_ADDR,
            NC10120143V1Addresses.AUTH_LEVEL_3_B0_ADDR};
        case "ITraceability":
          return new List<int>() {
            NC10120143V1Addresses.LOT_NUMBER_B0_ADDR,
            NC10120143V1Addresses.SERIAL_NUMBER_B0_ADDR
          };
        case "IAocV1":
          return new List<int>() {
            NC10120143V1Addresses.PWM1_CONTROL_ADDR
          };
      }
      return new List<int>();
    }

    public override bool HasBackup()
    {
      return true;
    }

    /// <summary>
    /// Six backup blocks, 0x20 to 0x25, whose CRC RestoreFromBackup checks.
    /// </summary>
    public override List<int> GetBackupDataAdresses()
    {
      var backupData = new List<int>();
      for (int i = 0x20; i <= 0x25; ++i)
      {
        backupData.Add(i);
      }
      return backupData;
    }

    /// <summary>
    /// Restores only if the backup CRC is readable and matches the backup data; it then copies
    /// blocks 35, 36 and 37 (0x23–0x25) onto blocks 3, 4 and 5, skipping any absent source. Blocks
    /// 0x20–0x22 are checked but not copied, true is returned even if a copy was skipped, and the
    /// main CRC is not recomputed.
    /// </summary>
    public override bool RestoreFromBackup()
    {
      bool valid;

      bool crcMatches = CrcChecker.CheckCrc(GetCrc(out valid, true), GetBackupDataForCrc());

      if (valid && crcMatches)
      {
        var data = new List<Tuple<int, int>>
      {
        new Tuple<int,int>(35,3),
        new Tuple<int,int>(36,4),
        new Tuple<int,int>(37,5),

      };

        foreach (Tuple<int, int> val in data)
        {
          if (memory.ContainsAddress(val.Item1))
          {
            memory.SetBlocksData(val.Item2, memory.GetRegister(val.Item1).GetData());
          }
        }
        return true;
      }
      else { return false; }
    }


  }
}
