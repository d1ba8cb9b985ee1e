// Stand-in for the game's script hook (GTA.Native), not the real library. Only the natives
// that the mod calls are known. Ped clothing is stored per ped and read back, an entity's blip
// can be looked up and removed through a pointer to its handle, and text drawn with the
// BEGIN/ADD/END text commands is kept as this frame's screen text. Every point is answered as
// on screen. The other natives (rects, markers, freezing, placing on the ground, text style,
// raw hashes) are accepted and change nothing that the mod reads.
using System.Linq;
using System.Text;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
        DRAW_MARKER,
        DRAW_RECT,
        END_TEXT_COMMAND_DISPLAY_TEXT,
        FREEZE_ENTITY_POSITION,
        GET_BLIP_FROM_ENTITY,
        GET_PED_DRAWABLE_VARIATION,
        GET_PED_TEXTURE_VARIATION,
        GET_SCREEN_COORD_FROM_WORLD_COORD,
        PLACE_OBJECT_ON_GROUND_PROPERLY,
        REMOVE_BLIP,
        SET_PED_COMPONENT_VARIATION,
        SET_TEXT_CENTRE,
        SET_TEXT_COLOUR,
        SET_TEXT_DROPSHADOW,
        SET_TEXT_FONT,
        SET_TEXT_SCALE,
    }

    public class InputArgument
    {
        internal readonly object Value;

        internal InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(int value)    => new InputArgument(value);
        public static implicit operator InputArgument(float value)  => new InputArgument(value);
        public static implicit operator InputArgument(bool value)   => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
    }

    public sealed class OutputArgument : InputArgument
    {
        private object _result;

        public OutputArgument() : base(null) { }

        /// <summary>A pointer to the value, which the native reads and may change.</summary>
        public OutputArgument(object value) : base(null) { _result = value; }

        internal void SetResult(object result) => _result = result;

        public T GetResult<T>() => (T)_result;
    }

    public static class Function
    {
        private static readonly StringBuilder _text = new StringBuilder();

        public static void Call(Hash hash, params InputArgument[] arguments) => Invoke(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            return result == null ? default : (T)result;
        }

        private static object Invoke(Hash hash, InputArgument[] args)
        {
            switch (hash)
            {
                case Hash.SET_PED_COMPONENT_VARIATION:
                    PedOf(args[0]).Components[(int)args[1].Value] = ((int)args[2].Value, (int)args[3].Value);
                    return null;
                case Hash.GET_PED_DRAWABLE_VARIATION:
                    return PedOf(args[0]).Component((int)args[1].Value).Drawable;
                case Hash.GET_PED_TEXTURE_VARIATION:
                    return PedOf(args[0]).Component((int)args[1].Value).Texture;
                case Hash.GET_BLIP_FROM_ENTITY:
                    var blip = EntityOf(args[0]).AttachedBlip;
                    return blip != null && blip.Exists() ? blip.Handle : 0;
                case Hash.REMOVE_BLIP:
                    // Takes a pointer to the handle and sets it to 0.
                    var pointer = (OutputArgument)args[0];
                    World.Blips.FirstOrDefault(b => b.Handle == pointer.GetResult<int>())?.Delete();
                    pointer.SetResult(0);
                    return null;
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT:
                    _text.Clear();
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    _text.Append((string)args[0].Value);
                    return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    Host.ScreenText.Add((_text.ToString(), (float)args[0].Value, (float)args[1].Value));
                    return null;
                case Hash.GET_SCREEN_COORD_FROM_WORLD_COORD:
                    ((OutputArgument)args[3]).SetResult(0.5f);
                    ((OutputArgument)args[4]).SetResult(0.5f);
                    return true;
                default:
                    return null;
            }
        }

        private static Entity EntityOf(InputArgument handle)
            => World.Entities.First(e => e.Handle == (int)handle.Value);

        private static Ped PedOf(InputArgument handle) => (Ped)EntityOf(handle);
    }
}
