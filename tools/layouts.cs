// Writes the planet layouts that ship with the game, resources/planets/<name>.txt, from the table below, in
// the form PlayfieldData.load reads them: a BinaryFormatter stream of a PlayfieldSaveLoadData. A building is
// "type level x z": its centre on the playfield in world units, where Playfield snaps it (cells of 2: an even
// width of cells centres on an even number, an odd width on an odd one). Run: dotnet run tools/layouts.cs
#:project ../src/Game.csproj
#:property EnableUnsafeBinaryFormatterSerialization=true
#pragma warning disable SYSLIB0011
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

var layouts = new (string name, string terrain, string buildings)[]
{
    // The new player's home bases (managers/CWNewUser), and the tutorial's (NewUserSetup.SaveHomebase).
    ("HomeBase_Terran", "PlayfieldPrefabMars", "T_HQ 1 0 0, T_Miner_Carbon 1 -13 9, T_Miner_Iridium 1 15 9, Nature_Rock 1 -20 -16, Nature_Rock 1 22 -18"),
    ("HomeBase_Alterian", "PlayfieldPrefabIce", "A_HQ 1 0 0, A_Miner_Carbon 1 -13 9, A_Miner_Iridium 1 15 9, Nature_Rock 1 -20 -16, Nature_Rock 1 22 -18"),
    // The tutorial's factory unlocks the flare (T_Homing_beacon) that its battle asks the player to use.
    ("900_a1_01_jt", "PlayfieldPrefabMars", "T_HQ 1 0 0, T_Miner_Carbon 1 -13 9, T_Factory 1 13 9, Nature_Rock 1 18 -14"),
    // The NPC planets of the galaxy map (scenes/galaxymap.view, galaxymap_tutorial.view).
    ("Aurelia", "PlayfieldPrefabMars", "A_HQ 1 0 0, A_Miner_Carbon 1 -11 11, A_Miner_Iridium 1 13 11"),
    ("Brontes", "PlayfieldPrefabIce", "T_HQ 1 0 0, T_Miner_Carbon 1 -11 11, T_Miner_Iridium 1 13 11, T_Turret 1 0 16"),
    ("Cydonia", "PlayfieldPrefabMars", "A_HQ 1 0 0, A_Miner_Carbon 1 -11 11"),
    ("Dravik", "PlayfieldPrefabIce", "A_HQ 2 0 0, A_Miner_Carbon 2 -11 11, A_Miner_Iridium 2 13 11, A_Miner_Uranium 1 1 17"),
    ("Eos", "PlayfieldPrefabIce", "T_HQ 1 0 0, T_Miner_Uranium 1 13 11"),
};

string folder = Path.Combine(Path.GetDirectoryName((string)AppContext.GetData("EntryPointFilePath")), "..", "resources", "planets");
Directory.CreateDirectory(folder);
foreach (var (name, terrain, buildings) in layouts)
{
    var data = new PlayfieldSaveLoadData { m_name = name, m_fileName = name + ".txt", m_terrainPrefabName = terrain, m_troopsData = null };
    foreach (string b in buildings.Split(','))
    {
        string[] f = b.Trim().Split(' ');
        data.m_buildingData.Add(new PlayfieldSaveLoadData.sBuildingData { PrefabName = f[0], Level = int.Parse(f[1]), PosX = float.Parse(f[2]), PosY = float.Parse(f[3]) });
    }
    using var file = File.Create(Path.Combine(folder, name + ".txt"));
    new BinaryFormatter().Serialize(file, data);
    Console.WriteLine("planets/" + name + ".txt");
}
