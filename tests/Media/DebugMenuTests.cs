/*
 * Gives DebugCharaList a short script and checks the characters it builds. In this data, CHARA 10
 * yields a NormalMan skeleton and CHARA 20 a NormalWoman. CHARA_PARTS fills one named part slot,
 * and CHARA_WEAPON sets weaponName and weaponName2.
 */
using System.Text;
using Xunit;

// The debug menu's character list: the characters the designers view, read from its script.
public class DebugMenuTests
{
	[Fact]
	public void CharacterListIsReadWithItsPartsAndWeapons()
	{
		DebugCharaList list = new DebugCharaList();
		list.Build(Encoding.UTF8.GetBytes(
			"CHARA 10;\n" +
			"CHARA_PARTS \"Hair\", \"hair_m_002\";\n" +
			"CHARA_WEAPON \"wep_sword_01\", \"wep_shield_01\";\n" +
			"CHARA 20;\n" +
			"CHARA_PARTS \"Face\", \"face_w_001\";\n" +
			"CHARA_PARTS \"Tail\", \"tail_001\";\n"));    // no such part: the line is refused

		Assert.Equal(2u, list.charaNum);
		CharaSetupData man = list.charaData[0];
		Assert.Equal(GDSCharaPartsList.SkeletonType.NormalMan, man.skeType);
		Assert.Equal("hair_m_002", man.partsName[(int)EditChara.Parts.Hair]);
		Assert.Equal("wep_sword_01", man.weaponName);
		Assert.Equal("wep_shield_01", man.weaponName2);

		CharaSetupData woman = list.charaData[1];
		Assert.Equal(GDSCharaPartsList.SkeletonType.NormalWoman, woman.skeType);
		Assert.Equal("face_w_001", woman.partsName[(int)EditChara.Parts.Face]);
		Assert.Null(woman.weaponName);
		// Only the Face slot holds a name, so the Tail line set nothing and every other slot
		// stayed null.
		Assert.Equal(1, System.Array.FindAll(woman.partsName, p => p != null).Length);
	}
}
