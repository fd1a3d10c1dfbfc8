/*
 * Run phases that GameBootstrap's input handling and HUD switch on.
 */
namespace Voidforged
{
    public enum RunState { Menu, Hangar, Running, LevelUp, Extracted, Dead }
}
