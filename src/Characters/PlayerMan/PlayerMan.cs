/*
 * Male player type with no members of its own; everything comes from Player.
 */
using Godot;


public sealed class PlayerMan : Player {}
