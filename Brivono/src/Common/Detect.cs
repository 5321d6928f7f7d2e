/*
 * Enumerations shared by the inspection code for camera kinds, trigger modes, image channels,
 * region shapes, matching methods and defect classification.
 */
namespace Brivono.Common
{
	public enum CamType
	{
		 Basler,
		 Mvs,
		 Viewer,
	}
	public enum ConditionType
	{
		 满足任意一个,
		 满足所有,
		 关闭,
	}
	public enum DefectContrast
	{
		 暗瑕疵,
		 亮瑕疵,
	}
	public enum DefectType
	{
		 /// <summary>
		 /// The numbers do not follow declaration order, for example MarkDian is 11 and OK is 12,
		 /// so any code that stores or compares these as integers relies on the explicit values.
		 /// </summary>
		 BaoDia = 0,
		 DBRYiChang = 1,
		 DianJiBuLiangN = 2,
		 DianJiBuLiangP = 3,
		 DianJiHuaShangN = 4,
		 DianJiHuaShangP = 5,
		 DianJiQuanZhuang = 6,
		 DianJiTuoLuo = 7,
		 DuoJin = 8,
		 FaGuangQuBuLiang = 9,
		 FaGuangQuHuaShang = 10,
		 FaLiang = 13,
		 FingerBuLiang = 14,
		 FingerDuanKai = 15,
		 FingerHuaShang = 16,
		 ITOBuLiang = 17,
		 MarkDian = 11,
		 OK = 12,
		 QieGeBuLiang = 19,
		 QuanZhuangBuLiang = 20,
		 RIEBuLiang = 21,
		 SiO2TuoLuo = 22,
		 SuanFaQieGe = 23,
		 WaiYanYiChang = 24,
		 YaShang = 25,
		 YiWu = 26,
		 Z1PVCanLiu = 27,
		 Z2MesaBuLiang = 28,
		 ShuangBao = 18,
		 /// <summary>
		 /// Other is 1000, well outside the 0 to 28 range of the named kinds.
		 /// </summary>
		 Other = 1000,
	}
	public enum FunType
	{
		 Mean,
		 Median,
		 Gray,
		 Standard,
		 Average,
	}
	public enum GroupType
	{
		 不作处理,
		 作为去除区域,
		 去除其他,
	}
	public enum ImgType
	{
		 Original = 0,
		 Red = 1,
		 Green = 2,
		 Blue = 3,
		 H = 4,
		 S = 5,
		 V = 6,
	}
	public enum InspectType
	{
		 普通瑕疵 = 0,
		 特殊瑕疵 = 1,
	}
	public enum LogicType
	{
		 不启用 = 0,
		 暗 = 1,
		 亮 = 2,
		 相等 = 3,
	}
    public enum MethodType
    {
         None = 0,
		 Match = 1,
		 Threshold = 2,
	}
	public enum RegionType
	{
		 无角度矩形,
		 有角度矩形,
	}
	public enum TrigMode
	{
		 Continue,
		 Inspect,
		 Software,
	}
}
