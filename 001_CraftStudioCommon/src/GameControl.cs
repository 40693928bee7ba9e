/*
 * Defines one configurable input binding, which can be an axis or a button driven by the keyboard,
 * a mouse button, a joystick button or a joystick axis, and stores it in a binary stream.
 * Serialize writes the fields in a fixed order and width, and Deserialize reads them back in that
 * same order. The reader and writer are dynamic, so their methods are resolved at runtime.
 */
using System;

using Microsoft.Xna.Framework.Input;

namespace CraftStudioCommon
{
    public class GameControl
    {
        public const ushort CurrentFormatVersion = 1;
        public const int MaxNameLength = 50;
        public string                Name;
        /// <summary>
        /// These defaults apply only to controls created directly, because Deserialize overwrites
        /// every one of these fields.
        /// </summary>
        public ControlType           Type= ControlType.Axis;
        public ControlSource         Source;
        public Keys                  PositiveKey;
        public Keys                  NegativeKey;
        public byte                  PositiveButtonIndex;
        public byte                  NegativeButtonIndex;
        public byte                  JoystickIndex;
        public byte                  JoystickAxisIndex;
        public float                 JoystickAxisDeadZone = 0.001f;
        public float                 AxisSensitivity = 1000f;
        public float                 AxisGravity = 1000f;
        public bool                  AxisSnap=true;

        /**************************/
        /* constructors           */
        /**************************/
        public GameControl(ushort _uiId, string _strName)
        { Id = _uiId; Name = _strName; }

        /**************************/
        /* enums                  */
        /**************************/
        public enum ControlType { Axis = 0, Button = 1, }
        public enum ControlSource { Keyboard = 0, MouseButton = 1, JoystickButton = 2, JoystickAxis = 3, }

        /**************************/
        /* properties             */
        /**************************/
        public ushort Id
        {
            get;
            // The Id can only be set in the constructor, which is why Deserialize reads the id
            // first and passes it in.
            private set;
        }

        /**************************/
        /* static functions       */
        /**************************/
        public static GameControl                   Deserialize(dynamic _reader, ushort _uiFormatVersion)
        {
            // The read order and sizes must match Serialize exactly: a 2-byte id, a string, eight
            // bytes, three 4-byte floats, then the snap byte. Reordering either method misreads
            // all the fields that follow.
            ushort uiId = _reader.ReadUInt16();
            string strName = _reader.ReadString();

            GameControl oGameControl = new GameControl(uiId, strName);

            oGameControl.Type = (ControlType)_reader.ReadByte();
            oGameControl.Source = (ControlSource)_reader.ReadByte();
            oGameControl.PositiveKey = (Keys)_reader.ReadByte();
            oGameControl.NegativeKey = (Keys)_reader.ReadByte();

            oGameControl.PositiveButtonIndex = _reader.ReadByte();
            oGameControl.NegativeButtonIndex = _reader.ReadByte();

            oGameControl.JoystickIndex = _reader.ReadByte();
            oGameControl.JoystickAxisIndex = _reader.ReadByte();
            oGameControl.JoystickAxisDeadZone = _reader.ReadSingle();
            oGameControl.AxisSensitivity = _reader.ReadSingle();
            oGameControl.AxisGravity = _reader.ReadSingle();
            // Any nonzero byte reads as true, while Serialize only ever writes 1 or 0.
            oGameControl.AxisSnap = _reader.ReadByte() != 0;

            return oGameControl;
        }

        /**************************/
        /* functions              */
        /**************************/
        public void                                 Serialize(dynamic _writer)
        {
            // Because _writer is dynamic, the Write overload is chosen from the argument's runtime
            // type. That makes Id a ushort and the floats singles, and the byte casts below fix
            // each enum at one byte.
            _writer.Write(Id);
            _writer.Write(Name);
            _writer.Write((byte)Type);
            _writer.Write((byte)Source);
            _writer.Write((byte)PositiveKey);
            _writer.Write((byte)NegativeKey);
            _writer.Write(PositiveButtonIndex);
            _writer.Write(NegativeButtonIndex);
            _writer.Write(JoystickIndex);
            _writer.Write(JoystickAxisIndex);
            _writer.Write(JoystickAxisDeadZone);
            _writer.Write(AxisSensitivity);
            _writer.Write(AxisGravity);
            _writer.Write((byte)(AxisSnap ? 1:0));
        }
    }
}
