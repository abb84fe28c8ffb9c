namespace SelroVan.Rules.Areas;

using SelroVan.Rules;


using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;


public static class AreaFloaters
{
    public const int ClearanceInRooms=8;
    // For each placed area, the rooms whose squares are fixed here: the lowest room
    // of every floor that stays where its layout put it, and the anchor room of
    // every floor that floats and has been found a free spot.
    public static List<Dictionary<int,(int X,int Y)>> Solve(IReadOnlyList<PlacedArea> world,IReadOnlyList<string> files,IReadOnlyList<Dictionary<int,(int X,int Y)>> authored)
    {
var answer=new List<Dictionary<int,(int X,int Y)>>();
// One entry per placed area, even for areas with no layout, so callers can index the answer by
// area.
for(var n=0;n<world.Count;n++)answer.Add(new Dictionary<int,(int X,int Y)>());
if(world.Count==0)return answer;
var taken=new List<((int X,int Y) At,string Owner)>();
var floaters=new List<Floater>();
var owner=new Dictionary<int,int>();
for(var n=0;n<world.Count;n++)
{
// Every room's area is recorded first, so Reaches can tell an exit into another area from one that
// stays home.
if(world[n].Area?.Rooms==null)continue;
foreach(var room in world[n].Area.Rooms)owner[room.Vnum]=n;
}
for(var n=0;n<world.Count;n++)
{
var area=world[n];
if(area.Layout==null||area.Layout.Placements.Count==0)continue;
// Hand placements may cover fewer areas than the world; a missing entry counts as no hand
// placement.
var hand=n<authored.Count?authored[n]:null;
var byFloor=new Dictionary<int,List<int>>();
foreach(var pair in area.Layout.FloorOf)
{
if(!byFloor.TryGetValue(pair.Value,out var list))byFloor[pair.Value]=list=new List<int>();
list.Add(pair.Key);
}
// The floor with the most rooms is the area's main one.
var main=-1;
var most=-1;
foreach(var floor in byFloor)
{
if(floor.Value.Count>most)
{
most=floor.Value.Count;
main=floor.Key;
}
}
// The shared origin is the top-left corner over the floors that stay put. With no such floor it
// stays at int.MaxValue.
var floorX=int.MaxValue;
var floorY=int.MaxValue;
foreach(var floor in byFloor)
{
// Floating floors are left out of the origin, so they cannot drag the fixed floors' world squares
// around.
if(floor.Key!=main&&!Anchored(floor.Value,hand)&&!Reaches(floor.Value,area.Area,owner,n))continue;
foreach(var vnum in floor.Value)
{
var span=area.Layout.Placements[vnum];
if(span.X<floorX)floorX=span.X;
if(span.Y<floorY)floorY=span.Y;
}
}
foreach(var floor in byFloor)
{
if(floor.Key==main||Anchored(floor.Value,hand)||Reaches(floor.Value,area.Area,owner,n))
{
foreach(var vnum in floor.Value)
{
// Each claimed square is tagged "file#floor" so Fits can ignore a floater's own squares.
taken.Add((WorldSquare(area,vnum,floorX,floorY),$"{files[n]}#{floor.Key}"));
}
var lowest=Lowest(floor.Value);
var at=area.Layout.Placements[lowest];
answer[n][lowest]=(at.X,at.Y);
continue;
}
// The floater keeps the area's shared origin, so its squares are measured in the same frame as the
// fixed floors.
var floater=Describe(n,files[n],floor.Key,floor.Value,area.Layout);
floater.FloorX=floorX;
floater.FloorY=floorY;
floaters.Add(floater);
}
}
// Biggest first, so the small ones fill in around them.
floaters.Sort((one,two)=>
{
var bySize=two.Local.Count.CompareTo(one.Local.Count);
if(bySize!=0)return bySize;
// Ties on size are broken by file, then floor number, so the layout comes out the same on every
// run.
var byFile=string.CompareOrdinal(one.File,two.File);
return byFile!=0?byFile:one.Piece.CompareTo(two.Piece);
});
foreach(var floater in floaters)
{
var area=world[floater.Index];
var at=Find(floater,area,taken);
// The anchor is the floater's lowest vnum, offset from the spot found by its distance to the
// floor's corner. For example, at (10,20), anchor local (3,5) and corner (1,2) give (12,23).
answer[floater.Index][floater.Anchor]=(at.X+(floater.AnchorLocal.X-floater.MinX),at.Y+(floater.AnchorLocal.Y-floater.MinY));
foreach(var span in floater.Local)
{
// Placed floaters claim their squares at once, so smaller ones placed later keep their distance
// from them.
taken.Add(((area.X+at.X+(span.X-floater.MinX)-floater.FloorX,area.Y+at.Y+(span.Y-floater.MinY)-floater.FloorY),$"{floater.File}#{floater.Piece}"));
}
}
return answer;
}
    // Whether any of these rooms has an exit into another area.
    static bool Reaches(List<int> rooms,AreaFile area,Dictionary<int,int> owner,int self)
    {
if(area?.Rooms==null)return false;
var mine=new HashSet<int>(rooms);
foreach(var room in area.Rooms)
{
if(!mine.Contains(room.Vnum))continue;
// Only the four edge doors are checked, so an up or down exit never makes a floor reach out.
for(var door=0;door<4;door++)
{
var exit=room.Exits[door];
if(exit!=null&&owner.TryGetValue(exit.ToVnum,out var other)&&other!=self)return true;
}
}
return false;
}
    static int Lowest(List<int> rooms)
    {
// On an empty list this returns int.MaxValue.
var answer=int.MaxValue;
foreach(var vnum in rooms)
{
if(vnum<answer)answer=vnum;
}
return answer;
}
    static bool Anchored(List<int> rooms,Dictionary<int,(int X,int Y)> hand)
    {
if(hand==null)return false;
foreach(var vnum in rooms)
{
if(hand.ContainsKey(vnum))return true;
}
return false;
}
    static Floater Describe(int index,string file,int piece,List<int> rooms,RoomLayout layout)
    {
var cells=new List<(int X,int Y)>(rooms.Count);
var minX=int.MaxValue;
var minY=int.MaxValue;
var anchor=int.MaxValue;
foreach(var vnum in rooms)
{
var span=layout.Placements[vnum];
cells.Add((span.X,span.Y));
if(span.X<minX)minX=span.X;
if(span.Y<minY)minY=span.Y;
if(vnum<anchor)anchor=vnum;
}
return new Floater{Index=index,File=file,Piece=piece,Local=cells,MinX=minX,MinY=minY,Anchor=anchor,AnchorLocal=(layout.Placements[anchor].X,layout.Placements[anchor].Y)};
}
    static (int X,int Y) WorldSquare(PlacedArea area,int vnum,int baseX,int baseY)
    {
var span=area.Layout.Placements[vnum];
return (area.X+span.X-baseX,area.Y+span.Y-baseY);
}
    static (int X,int Y) Find(Floater floater,PlacedArea area,List<((int X,int Y) At,string Owner)>taken)
    {
var startX=floater.FloorX;
var startY=floater.FloorY;
// Searching down as far as it will fit always terminates: far below
// everything there is nothing in the way, and a floor this size fits.
for(var lift=startY;lift<startY+4096;lift++)
{
for(var slide=startX;slide<=startX+64;slide++)
{
if(Fits(floater,area,taken,slide,lift))return (slide,lift);
}
}
return (startX,startY+4096);
}
    static bool Fits(Floater floater,PlacedArea area,List<((int X,int Y) At,string Owner)>taken,int x,int y)
    {
// Measured Chebyshev-style: a room is its cell.
var own=$"{floater.File}#{floater.Piece}";
foreach(var span in floater.Local)
{
var cellX=area.X+x+(span.X-floater.MinX)-floater.FloorX;
var cellY=area.Y+y+(span.Y-floater.MinY)-floater.FloorY;
foreach(var claim in taken)
{
if(claim.Owner==own)continue;
var onX=cellX-claim.At.X;if(onX<0)onX=-onX;
var onY=cellY-claim.At.Y;if(onY<0)onY=-onY;
// A square is too close when it is fewer than ClearanceInRooms squares away on both axes from any
// other owner's square. This check is quadratic in cells times claims.
if((onX>onY?onX:onY)<ClearanceInRooms)return false;
}
}
return true;
}
    struct Floater
    {
        public int Index;
        public string File;
        public int Piece;
        public List<(int X,int Y)>Local;
        public int MinX;
        public int MinY;
        public int Anchor;
        public (int X,int Y)AnchorLocal;
        public int FloorX;
        public int FloorY;
    }
}

public static class AreaLibraries
{
    public const string FileName="library.lst";
    /// <summary>
    /// Names compare without case, so "Town.are" and "town.are" count as one library.
    /// </summary>
    static readonly HashSet<string>files=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public static int Count=>files.Count;
    public static IEnumerable<string>All=>files;
    public static void Clear()
    {
files.Clear();
}
    public static bool IsLibrary(string fileName)
    {
// The name is trimmed before lookup, just as Read trims each line before storing it.
return!string.IsNullOrEmpty(fileName)&&files.Contains(fileName.Trim());
}
    public static void Read(string text,List<string>problems=null)
    {
if(string.IsNullOrEmpty(text))return;
foreach(var raw in text.Split('\n'))
{
var line=raw.Trim();
// A '#' anywhere on a line starts a comment, and "$" alone on a line is skipped.
var comment=line.IndexOf('#');
if(comment>=0)line=line.Substring(0,comment).Trim();
if(line.Length==0||line=="$")continue;
// One area per line; nothing else is worth breaking a line over.
if(!line.EndsWith(".are",StringComparison.OrdinalIgnoreCase))
{
problems?.Add("library.lst: '"+line+"' is not an .are file; skipped.");
continue;
}
files.Add(line);
}
}
}

public static class AreaPlacements
{
    public const string FileName="placement.lst";
    public const int ParkingRow=-1000;
    public const int Gap=8;// Room squares of clearance kept free around each area.
    // All of the file: area -> (x, y), in room units.
static readonly Dictionary<string,(int X,int Y)>placed=new Dictionary<string,(int X,int Y)>(StringComparer.OrdinalIgnoreCase);
    // Rooms that SIT IN ANOTHER AREA'S BLOCK, moved on their own: (file, vnum) -> world square.
    //
    // This is for an area that wanders -- Sprongletown straying along one of
    // Darkwatch's streets, say -- which a whole-area move cannot express,
    // because the other end of it does not move.
static readonly Dictionary<(string,int),(int X,int Y)>pieces=new Dictionary<(string,int),(int X,int Y)>();
    public static IReadOnlyDictionary<string,(int X,int Y)>All=>placed;
    public static bool TryPieceOf(string file,int room,out (int X,int Y)at)
    {
return pieces.TryGetValue((file??"",room),out at);
}
    // Every moved piece of one area.
    public static Dictionary<int,(int X,int Y)>PiecesIn(string file)
    {
var answer=new Dictionary<int,(int X,int Y)>();
foreach(var hand in pieces)
{
if(string.Equals(hand.Key.Item1,file,StringComparison.OrdinalIgnoreCase))
{
answer[hand.Key.Item2]=hand.Value;
}
}
return answer;
}
    // An area is PARKED until someone puts it somewhere. The world grid is not an
    // infinite plane -- a coordinate is six characters, and anything that tries
    // to stream over it walks off the edge -- so where an area ends up is
    // DECIDED, and written down here, rather than falling out of a default. A
    // parked area sits far along the negative-y border road, in its own line.
    public static bool TryPlacementOf(string file,out (int X,int Y)at)
    {
return placed.TryGetValue(file??"",out at);
}
    public static bool IsPlaced(string file)
    {
return placed.ContainsKey(file??"");
}
    public static void Set(string file,int x,int y)
    {
if(string.IsNullOrWhiteSpace(file))return;
placed[file.Trim()]=(x,y);
}
    public static bool Remove(string file)
    {
return placed.Remove(file??"");
}
    public static void Clear()
    {
placed.Clear();
pieces.Clear();
}
    public static void Read(string text,List<string>problems=null)
    {
if(text==null)return;
var lines=text.Replace("\r\n","\n").Split('\n');
for(var n=0;n<lines.Length;n++)
{
var raw=lines[n].Trim();
if(raw.Length==0||raw.StartsWith("#",StringComparison.Ordinal))continue;
var parts=raw.Split(new[]{' ','\t'},StringSplitOptions.RemoveEmptyEntries);
if(parts.Length<3)
{
// Lines with fewer than three fields are reported and skipped. Extra fields after x and y are
// ignored.
problems?.Add($"{FileName} line {n+1}: expected `<area.are> <x> <y>` or {"`<area.are>:<room> <x> <y>`, got '"}{raw}'.");
continue;
}
if(!int.TryParse(parts[1],System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture,out var x)||!int.TryParse(parts[2],System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture,out var y))
{
problems?.Add($"{FileName} line {n+1}: '{parts[1]} {parts[2]}' is not a coordinate.");
continue;
}
var colon=parts[0].IndexOf(':');
// A colon at position 0 is not a piece key, so that whole word is stored as an area name.
if(colon>0)
{
var file=parts[0].Substring(0,colon);
var tail=parts[0].Substring(colon+1);
if(!int.TryParse(tail,System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture,out var room))
{
problems?.Add($"{FileName} line {n+1}: '{tail}' is not a room vnum.");
continue;
}
// A later line for the same key replaces an earlier one, both for pieces and for areas.
pieces[(file,room)]=(x,y);
continue;
}
placed[parts[0]]=(x,y);
}
}
    /// <summary>
    /// Only whole-area placements are written here. Pieces read from the file are not written back.
    /// </summary>
    public static string Write()
    {
var answer=new System.Text.StringBuilder();
answer.AppendLine("# Where each area sits in the world, in ROOM coordinates.");
answer.AppendLine("# Placed by hand -- see the `area` command. An area not listed here is");
answer.AppendLine($"# parked far away at y {ParkingRow} rather than dropped on the origin.");
answer.AppendLine("#");
answer.AppendLine("# area                    x      y");
var names=new List<string>(placed.Keys);
names.Sort(StringComparer.OrdinalIgnoreCase);
foreach(var name in names)
{
var at=placed[name];
// Names longer than 24 characters push the columns right. Read splits on whitespace, so the file
// still reads back.
answer.AppendLine($"{name,-24} {at.X,6} {at.Y,6}");
}
return answer.ToString();
}
    // Where a newly discovered area sits, along the parking row.
    public static (int X,int Y)Parking(int alongTheRow)
    {
return(alongTheRow,ParkingRow);
}
}

public static class AreaVerb
{
    public const string Usage="area where [file] | area <north|south|east|west> <file> | area at <file> <x> <y> | area move <file> <dx> <dy> | area list | area save";
    public const string Restart="Written. Restart the server to walk it.";
    public const string Unknown="No loaded area by that name.";
    public const string NotInAnArea="You are not standing in any area.";
    public static AreaResult Run(Character actor,string argument,int roomSize)
    {
var said=new List<string>();
var result=new AreaResult{Said=said,Changed=false};
var parts=(argument??"").Trim().Split(new[]{' ','\t'},StringSplitOptions.RemoveEmptyEntries);
if(parts.Length==0)
{
said.Add(Usage);
return result;
}
switch(parts[0].ToLowerInvariant())
{
case"list":
return List(said,result);
case"save":
// The world is read once, at boot, and there is no way to tell it
// to read again. Saying the file is written and then carrying on
// would leave the two answers to the same question disagreeing,
// so the reloading is said out loud.
said.Add(Restart);
// Changed tells the caller to write the file; this command alters nothing itself.
result.Changed=true;
return result;
case"where":
return Where(actor,parts,said,result);
case"north":
return Beside(actor,parts,0,said,result,roomSize);
case"east":
return Beside(actor,parts,1,said,result,roomSize);
case"south":
return Beside(actor,parts,2,said,result,roomSize);
case"west":
return Beside(actor,parts,3,said,result,roomSize);
case"at":
return At(parts,said,result,absolute:true);
case"move":
return At(parts,said,result,absolute:false);
default:
said.Add(Usage);
return result;
}
}
    static AreaResult List(List<string>said,AreaResult result)
    {
var names=new List<string>();
foreach(var name in WorldRooms.ShapedAreas)names.Add(name);
names.Sort(StringComparer.OrdinalIgnoreCase);
said.Add($"{names.Count} area(s) loaded:");
foreach(var name in names)
{
(int Width,int Length) size=WorldRooms.SizeOf(name);
if(AreaPlacements.TryPlacementOf(name,out var at))
{
said.Add($"  {name,-22} at {at.X,5},{at.Y,5}   {size.Width}x{size.Length} rooms");
continue;
}
said.Add($"  {name,-22} PARKED           {size.Width}x{size.Length} rooms");
}
return result;
}
    static AreaResult Where(Character actor,string[]parts,List<string>said,AreaResult result)
    {
var file=parts.Length>1?parts[1]:AreaUnder(actor);
if(string.IsNullOrEmpty(file)){said.Add(NotInAnArea);return result;}
if(WorldRooms.ShapeOf(file).Count==0){said.Add(Unknown);return result;}
(int Width,int Length) size=WorldRooms.SizeOf(file);
if(AreaPlacements.TryPlacementOf(file,out var at))
{
said.Add($"{file} is at {at.X},{at.Y} and is {size.Width}x{size.Length} rooms.");
}
else
{
said.Add($"{file} is PARKED off the map. It is {size.Width}x{size.Length} rooms.");
}
return result;
}
    static AreaResult Beside(Character actor,string[]parts,int door,List<string>said,AreaResult result,int roomSize)
    {
if(parts.Length<2){said.Add(Usage);return result;}
var newFile=parts[1];
var newShape=WorldRooms.ShapeOf(newFile);
if(newShape.Count==0){said.Add(Unknown);return result;}
var oldFile=AreaUnder(actor);
if(string.IsNullOrEmpty(oldFile)){said.Add(NotInAnArea);return result;}
if(!AreaPlacements.TryPlacementOf(oldFile,out var oldAt))
{
said.Add($"{oldFile} is itself parked. Place it first, then hang others off it.");
return result;
}
// Area coordinates are in room squares, and Gap squares of breathing room
// are kept between the two areas.
(int Width,int Length) oldSize=WorldRooms.SizeOf(oldFile);
(int Width,int Length) newSize=WorldRooms.SizeOf(newFile);
var x=oldAt.X;
var y=oldAt.Y;
switch(door)
{
case 0:
// North and east step past the old area's own size; south and west step back by the new area's
// size. Either way, Gap squares separate the two edges.
y+=oldSize.Length+AreaPlacements.Gap;
break;
case 1:
x+=oldSize.Width+AreaPlacements.Gap;
break;
case 2:
y-=newSize.Length+AreaPlacements.Gap;
break;
default:
x-=newSize.Width+AreaPlacements.Gap;
break;
}
return Put(newFile,x,y,said,result,$"{Portals.Names[door]} of {oldFile}");
}
    static AreaResult At(string[]parts,List<string>said,AreaResult result,bool absolute)
    {
if(parts.Length<4){said.Add(Usage);return result;}
var file=parts[1];
if(WorldRooms.ShapeOf(file).Count==0){said.Add(Unknown);return result;}
// Coordinates typed here are parsed with the current culture, unlike those in placement.lst.
if(!int.TryParse(parts[2],out var x)||!int.TryParse(parts[3],out var y))
{
said.Add("Those are not coordinates.");
return result;
}
if(!absolute)
{
// `move X dx dy` rather than typing both new coordinates: what a
// builder means is usually "a little further north".
if(!AreaPlacements.TryPlacementOf(file,out var here)){said.Add($"{file} is parked, so there is nothing to move it from. Use `area at`.");return result;}
x+=here.X;
y+=here.Y;
}
return Put(file,x,y,said,result,"there");
}
    static AreaResult Put(string file,int x,int y,List<string>said,AreaResult result,string describedAs)
    {
// A hand placement can end up on top of another area. Refused rather
// than laid, so nothing else moves until the builder asks again knowing
// what they are overlapping.
if(WorldRooms.WouldCollide(file,x,y,out var against))
{
said.Add($"That would put {file} on top of {against}. Nothing moved.");
return result;
}
AreaPlacements.Set(file,x,y);
said.Add($"{file} goes {describedAs} -- {x},{y}.");
said.Add(Restart);
result.Changed=true;
return result;
}
    // The area the character is standing in, by looking up the room they are
    // in: the builder's frame of reference is always "the area around me",
    // because half the point of this command is to lay hands on it.
    static string AreaUnder(Character actor)
    {
// An empty string stands for "not in an area", and every caller tests for it with IsNullOrEmpty.
if(actor==null)return"";
if(!WorldRooms.TryRoomAt(actor.X,actor.Y,out var room))return"";
if(!WorldRooms.TryAreaOf(room,out var area))return"";
return area;
}
}

// The doors a room can open through -- its four edges, plus up and down by the
// stairs -- and the probes that tell which one a point stands in.
public static class Portals
{
    public const int None=-1;
    // Indexed by door: north, east, south, west, up, down.
    public static readonly string[]Names={"north","east","south","west","up","down"};
    // How wide a door's opening along an edge runs: as wide as a stair's footprint.
    public static int WidthFor(int roomSize)
    {
return Stairs.FootprintFor(roomSize);
}
    // Whether a cell of a room belongs to a door's opening. Up and down ask the stairs.
    public static bool Covers(int door,int roomSize,int cellX,int cellY)
    {
if(door==Stairs.UpDoor)return Stairs.Covers(Stairway.Up,roomSize,cellX,cellY);
if(door==Stairs.DownDoor)return Stairs.Covers(Stairway.Down,roomSize,cellX,cellY);
return CoversRift(door,roomSize,cellX,cellY);
}
    // The same answer for a particular room, so its stairs can be looked up.
    public static bool Covers(int roomVnum,int door,int roomSize,int cellX,int cellY)
    {
if(door==Stairs.UpDoor)return Stairs.Covers(roomVnum,Stairway.Up,roomSize,cellX,cellY);
if(door==Stairs.DownDoor)return Stairs.Covers(roomVnum,Stairway.Down,roomSize,cellX,cellY);
return CoversRift(door,roomSize,cellX,cellY);
}
    static bool CoversRift(int door,int roomSize,int cellX,int cellY)
    {
if(door<0||door>3)return false;
var width=WidthFor(roomSize);
// The opening is centred along the edge. For example, roomSize 10 with width 4 gives cells 3 to 6.
var low=(roomSize-width)/2;
var high=low+width-1;
// Openings sit one cell in from the wall, on row or column 1 and roomSize-2.
var near=1;
var far=roomSize-2;
switch(door)
{
case 0:
return cellY==far&&cellX>=low&&cellX<=high;
case 1:
return cellX==far&&cellY>=low&&cellY<=high;
case 2:
return cellY==near&&cellX>=low&&cellX<=high;
case 3:
return cellX==near&&cellY>=low&&cellY<=high;
}
return false;
}
    // Where a door belongs in WORLD coordinates: just inside the middle of its
    // edge. Up and down ask the stairs.
    public static bool TryPositionOf(int roomVnum,int door,int roomSize,out (float X,float Y)at)
    {
at=default;
// The door's target room, and its centre, must be known before any position is given, even though
// only the room's own corner is used below.
if(!WorldRooms.TryPortal(roomVnum,door,out var subject))return false;
if(!WorldRooms.TryCentreOf(subject,out var origin))return false;
if(!WorldRooms.TryOriginOf(roomVnum,out (float X,float Y) corner))return false;
if(door==Stairs.UpDoor)return Stairs.TryPositionOf(roomVnum,Stairway.Up,roomSize,out at);
if(door==Stairs.DownDoor)return Stairs.TryPositionOf(roomVnum,Stairway.Down,roomSize,out at);
// The centre of cells 0 to roomSize-1. For example, 10 gives 4.5.
var centre=(roomSize-1)*0.5f;
var near=1f;
var far=roomSize-2;
switch(door)
{
case 0:
at=(corner.X+centre,corner.Y+far);
break;
case 1:
at=(corner.X+far,corner.Y+centre);
break;
case 2:
at=(corner.X+centre,corner.Y+near);
break;
default:
at=(corner.X+near,corner.Y+centre);
break;
}
return true;
}
    // The door the point is standing in, or None out in the floor.
    public static int Under(int roomVnum,float worldX,float worldY,int roomSize)
    {
if(!WorldRooms.TryCellIn(roomVnum,worldX,worldY,out var cellX,out var cellY))return None;
// The first door in order north, east, south, west, up, down that covers the cell wins.
for(var door=0;door<=5;door++)
{
if(WorldRooms.TryPortal(roomVnum,door,out _)&&Covers(roomVnum,door,roomSize,cellX,cellY))return door;
}
return None;
}
    // As Under, but with a player's radius: standing just inside a door counts.
    //
    // Under is tried first, so a character whose centre is in a door is untouched.
    public static int Under(int roomVnum,float worldX,float worldY,int roomSize,float radius)
    {
var centred=Under(roomVnum,worldX,worldY,roomSize);
if(centred!=None||radius<=0f)return centred;
if(!WorldRooms.TryOriginOf(roomVnum,out (float X,float Y) corner))return None;
// Only the cells the radius box touches are searched. If either corner falls outside the room, the
// search gives no door.
if(!WorldRooms.TryCellIn(roomVnum,worldX-radius,worldY-radius,out var lowX,out var lowY))return None;
if(!WorldRooms.TryCellIn(roomVnum,worldX+radius,worldY+radius,out var highX,out var highY))return None;
// Nearest covered cell to the probe, so a centre standing between two doors
// does not depend on the loop order.
var best=None;
var bestDistance=float.MaxValue;
for(var door=0;door<=5;door++)
{
if(!WorldRooms.TryPortal(roomVnum,door,out _))continue;
for(var cellY=lowY;cellY<=highY;cellY++)
for(var cellX=lowX;cellX<=highX;cellX++)
{
if(!Covers(roomVnum,door,roomSize,cellX,cellY))continue;
var midX=corner.X+cellX;
var midY=corner.Y+cellY;
var distanceX=midX-worldX;
var distanceY=midY-worldY;
var distance=distanceX*distanceX+distanceY*distanceY;
// A strict less-than keeps the earlier door on an exact tie.
if(distance>=bestDistance)continue;
bestDistance=distance;
best=door;
}
}
return best;
}
    // Whether moving from one door reading to another means stepping into a door.
    public static bool Takes(int wasOn,int nowOn)
    {
// Staying on the same door, or stepping off one, is not taking it.
return nowOn!=None&&wasOn!=nowOn;
}
    // The door on the far side: north and south, east and west, up and down.
    public static int Opposite(int door)
    {
if(door==Stairs.UpDoor)return Stairs.DownDoor;
if(door==Stairs.DownDoor)return Stairs.UpDoor;
// For example, north (0) gives south (2), and west (3) gives north (1).
if(door>=0&&door<=3)return (door+2)%4;
return None;
}
    // Where someone comes out: just inside the door opposite the one they came
    // by, or else the middle of the room.
    public static bool TryArrival(int toRoom,int cameBy,int roomSize,out (float X,float Y)at)
    {
var entry=Opposite(cameBy);
if(entry!=None&&TryPositionOf(toRoom,entry,roomSize,out at))return true;
return WorldRooms.TryCentreOf(toRoom,out at);
}
    public static string Arrival(int door)
    {
if(door==Stairs.UpDoor)return Stairs.Arrival(Stairway.Up);
if(door==Stairs.DownDoor)return Stairs.Arrival(Stairway.Down);
return"You step through the rift.";
}
    public static IReadOnlyList<int>Doors{get;}=new[]{0,1,2,3,4,5};
}
