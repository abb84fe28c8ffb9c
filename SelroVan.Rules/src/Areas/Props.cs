namespace SelroVan.Rules.Areas;

using SelroVan.Rules;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;


public sealed class RoomProps
{
    public int Vnum;
    public CellOverride[,]Mask;
    // Builders' notes. Read and carried through a save untouched; nothing in
    // the world reads them, because the decorations below are what the room
    // actually looks like and these are why someone left them there.
    public List<string>Comments=new List<string>();
    public List<DecorPlacement>Decor=new List<DecorPlacement>();
    // Things left lying about: the builder's `set item` and NPC loot. Looked at,
    // taken, carried through a save untouched.
    public List<ItemPlacement>Items=new List<ItemPlacement>();
}

// One file of builder props.
public sealed class PropsFile
{
    public int FormatVersion;
    readonly Dictionary<int,RoomProps>rooms=new Dictionary<int,RoomProps>();
    public IReadOnlyDictionary<int,RoomProps>Rooms=>rooms;
    /// <summary>
    /// Asking for a room creates it if it is missing, so a lookup alone adds an entry that will be
    /// saved. TryRoom looks without adding one.
    /// </summary>
    public RoomProps Room(int vnum)
    {
if(!rooms.TryGetValue(vnum,out var room))
{
    room=new RoomProps{Vnum=vnum};
    rooms[vnum]=room;
}
return room;
}
    public bool TryRoom(int vnum,out RoomProps props)
    {
return rooms.TryGetValue(vnum,out props);
}
    public string AreaFileName="";
    // The file this was read from; empty when it was not read from one.
    public string FileName="";
    public List<string>Header=new List<string>();
}

public class PropsFormatException:Exception
{
    public PropsFormatException(string message):base(message){}
}
