/*
 * Turns error codes into Return objects that hold a Chinese message for the user. Codes are
 * compared as strings against the Description text of CODECLA members, which DES reads by
 * reflection. Most codes go through the single-argument codeStr; the other overloads handle the
 * general exception code, the wrong-PIN code and the out-of-memory code. On the wrong-PIN paths,
 * privedor.Service.ReadPinCount is asked for the remaining tries when the key is served by
 * ngp11v211.dll or is a Feitian device. A code that no branch matches yields a Return with null
 * Code and Message, or null from the overload that returns a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRio
{
	internal class UTCENUM
	{
		/// <summary>
		/// Returns the text of the first DescriptionAttribute on the enum member, or the member
		/// name when there is none; a member marked [Description("x")] gives "x". A value that is
		/// not a single named member, such as a flag combination printed as "A, B" or a bare
		/// number, has no field of that name, so GetField returns null and the next call throws
		/// NullReferenceException.
		/// </summary>
		public static string DES(Enum value)
		{
			// A null enum throws ArgumentException whose message is just the word value.
			bool flag = value == null;
			if (flag)
			{
				throw new ArgumentException("value");
			}
			string text = value.ToString();
			object[] customAttributes = value.GetType().GetField(text).GetCustomAttributes(typeof(global::System.ComponentModel.DescriptionAttribute), false);
			bool flag2 = customAttributes != null && customAttributes.Length != 0;
			if (flag2)
			{
				text = ((global::System.ComponentModel.DescriptionAttribute)customAttributes[0]).Description;
			}
			return text;
		}

		/// <summary>
		/// Fills the Return only for the general code E0x03000000, copying the exception's message;
		/// any other code gives an empty Return and e is never read.
		/// </summary>
		public static Return codeStr(string code, Exception e)
		{
			Return @return = new Return();
			// Every string-keyed overload calls code.Equals, so a null code throws
			// NullReferenceException before any comparison.
			bool flag = code.Equals(UTCENUM.DES(CODECLA.E0x03000000));
			if (flag)
			{
				@return.Code = code;
				@return.Message = e.Message;
			}
			return @return;
		}

		/// <summary>
		/// Unlike the other overloads this returns a bare string: null for any result other than
		/// CKR_PIN_INCORRECT, otherwise the wrong-PIN message.
		/// </summary>
		public static string codeStr(Net.Pkcs11Interop.Common.CKR code, List<string> keys)
		{
			Return @return = new Return();
			bool flag = code != Net.Pkcs11Interop.Common.CKR.CKR_PIN_INCORRECT;
			string result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = keys != null;
				if (flag2)
				{
					// Only the first entry is examined, so a list that is not null but empty
					// throws ArgumentOutOfRangeException; when that path names ngp11v211.dll, the
					// remaining tries are read and spliced into the message.
					bool flag3 = keys[0].Contains("ngp11v211.dll");
					if (flag3)
					{
						privedor.Service service = new privedor.Service();
						// A new Service is created on each call, and the count is placed between
						// the remaining-tries text and its unit word.
						result = "钥匙密码错误,剩余次数：" + service.ReadPinCount().ToString() + "次\r\n请确认钥匙PIN码后重试";
					}
					else
					{
						result = "钥匙密码错误\r\n请确认钥匙PIN码后重试";
					}
				}
				else
				{
					result = "钥匙密码错误\r\n请确认钥匙PIN码后重试";
				}
			}
			return result;
		}

		/// <summary>
		/// Same wrong-PIN logic as the CKR overload that takes keys, but keyed on the string code
		/// E0x03000008 and wrapped in a Return with Code set.
		/// </summary>
		public static Return codeStr(string code, List<string> keys)
		{
			Return @return = new Return();
			// The message depends on the first module path in keys: with ngp11v211.dll it reports
			// the remaining tries, otherwise it gives the plain wrong-PIN text; a null list also
			// gives the plain text.
			bool flag = code.Equals(UTCENUM.DES(CODECLA.E0x03000008));
			if (flag)
			{
				@return.Code = code;
				bool flag2 = keys != null;
				if (flag2)
				{
					bool flag3 = keys[0].Contains("ngp11v211.dll");
					if (flag3)
					{
						privedor.Service service = new privedor.Service();
						@return.Message = "钥匙密码错误,剩余次数：" + service.ReadPinCount().ToString() + "次\r\n请确认钥匙PIN码后重试";
					}
					else
					{
						@return.Message = "钥匙密码错误\r\n请确认钥匙PIN码后重试";
					}
				}
				else
				{
					@return.Message = "钥匙密码错误\r\n请确认钥匙PIN码后重试";
				}
			}
			return @return;
		}

		/// <summary>
		/// Decides on the device's hardware vendor text rather than on the module path; Code stays
		/// null on every path, and only Message is set.
		/// </summary>
		public static Return codeStr(Net.Pkcs11Interop.Common.CKR code, string hver)
		{
			Return @return = new Return();
			bool flag = code == Net.Pkcs11Interop.Common.CKR.CKR_PIN_INCORRECT;
			if (flag)
			{
				bool flag2 = !string.IsNullOrEmpty(hver);
				if (flag2)
				{
					// ToLower makes the test case-insensitive, so "FeiTian" and "FEITIAN" both add
					// the retry count.
					bool flag3 = hver.ToLower().Contains("feitian");
					if (flag3)
					{
						privedor.Service service = new privedor.Service();
						@return.Message = "钥匙密码错误,剩余次数：" + service.ReadPinCount().ToString() + "次\r\n请确认钥匙PIN码后重试";
					}
					else
					{
						@return.Message = "钥匙密码错误\r\n请确认钥匙PIN码后重试";
					}
				}
				else
				{
					@return.Message = "钥匙密码错误\r\n请确认钥匙PIN码后重试";
				}
			}
			return @return;
		}

		/// <summary>
		/// Handles only E0x03000015; msg is inserted as the remaining space in KB, so "12" reads as
		/// 12KB left.
		/// </summary>
		public static Return codeStr(string code, string msg)
		{
			Return @return = new Return();
			bool flag = code.Equals(UTCENUM.DES(CODECLA.E0x03000015));
			if (flag)
			{
				@return.Code = code;
				@return.Message = "钥匙内存不足\r\n剩余空间：" + msg + "KB,请尝试较小的数据或者联系服务QQ100000000协助清理不需要的数据";
			}
			return @return;
		}

		/// <summary>
		/// Covers the CODECLA codes from E0x03000001 to E0x03000058 except E0x03000008 and
		/// E0x03000015, which need extra data and have their own overloads; those two, and
		/// E0x03000000, give an empty Return here.
		/// </summary>
		public static Return codeStr(string code)
		{
			Return @return = new Return();
			bool flag = code.Equals(UTCENUM.DES(CODECLA.E0x03000001));
			if (flag)
			{
				@return.Code = code;
				@return.Message = "缺少参数或参数格式错误\r\n请确认输入数据是否正确";
			}
			// The checks are separate if statements, not else-if, so every one runs and calls DES
			// through reflection even after a match; if two members ever shared a description, the
			// later branch would overwrite Code and Message.
			bool flag2 = code.Equals(UTCENUM.DES(CODECLA.E0x03000002));
			if (flag2)
			{
				@return.Code = code;
				@return.Message = "查找不到任何数据\r\n请联系联系服务QQ100000000确认钥匙是否有签章数据";
			}
			bool flag3 = code.Equals(UTCENUM.DES(CODECLA.E0x03000003));
			if (flag3)
			{
				@return.Code = code;
				@return.Message = "数据没有写入到电子钥匙\r\n请尝试重新写入";
			}
			bool flag4 = code.Equals(UTCENUM.DES(CODECLA.E0x03000004));
			if (flag4)
			{
				@return.Code = code;
				@return.Message = "证书过期\r\n请联系服务QQ100000000咨询证书续期";
			}
			bool flag5 = code.Equals(UTCENUM.DES(CODECLA.E0x03000005));
			if (flag5)
			{
				@return.Code = code;
				@return.Message = "PIN码修改失败\r\n请确保原PIN码正确并且可以登录";
			}
			bool flag6 = code.Equals(UTCENUM.DES(CODECLA.E0x03000006));
			if (flag6)
			{
				@return.Code = code;
				@return.Message = "没有读取到钥匙相关信息\r\n请检查钥匙是否插入或重新拔插钥匙后重试";
			}
			bool flag7 = code.Equals(UTCENUM.DES(CODECLA.E0x03000007));
			if (flag7)
			{
				@return.Code = code;
				@return.Message = "获取签章数据失败了\r\n请重启辅助控件并重新拔插电子钥匙";
			}
			bool flag8 = code.Equals(UTCENUM.DES(CODECLA.E0x03000009));
			if (flag8)
			{
				@return.Code = code;
				@return.Message = "未检测到电子钥匙\r\n请检查电子钥匙驱动或者示例辅助控件是否安装或者损坏";
			}
			bool flag9 = code.Equals(UTCENUM.DES(CODECLA.E0x03000010));
			if (flag9)
			{
				@return.Code = code;
				@return.Message = "获取签章数据失败\r\n请点击“更多帮助”查找解决方法";
			}
			bool flag10 = code.Equals(UTCENUM.DES(CODECLA.E0x03000011));
			if (flag10)
			{
				@return.Code = code;
				@return.Message = "电子钥匙登录失败\r\n请拔插电子钥匙并重新尝试";
			}
			bool flag11 = code.Equals(UTCENUM.DES(CODECLA.E0x03000012));
			if (flag11)
			{
				@return.Code = code;
				@return.Message = "证书不存在或者证书没有准备好\r\n请重新尝试，如果仍然无法获取，请拔插电子钥匙再次尝试，请联系服务QQ100000000解决";
			}
			bool flag12 = code.Equals(UTCENUM.DES(CODECLA.E0x03000013));
			if (flag12)
			{
				@return.Code = code;
				@return.Message = "签章数据超过使用期限\r\n请联系服务QQ100000000咨询相关续期操作";
			}
			bool flag13 = code.Equals(UTCENUM.DES(CODECLA.E0x03000014));
			if (flag13)
			{
				@return.Code = code;
				@return.Message = "删除签章数据失败\r\n请点击“更多帮助”查找解决方法";
			}
			bool flag14 = code.Equals(UTCENUM.DES(CODECLA.E0x03000016));
			if (flag14)
			{
				@return.Code = code;
				@return.Message = "出现了一个未知异常\r\n请联系服务QQ100000000进行处理";
			}
			bool flag15 = code.Equals(UTCENUM.DES(CODECLA.E0x03000017));
			if (flag15)
			{
				@return.Code = code;
				@return.Message = "操作失败了\r\n请检查网络";
			}
			bool flag16 = code.Equals(UTCENUM.DES(CODECLA.E0x03000018));
			if (flag16)
			{
				@return.Code = code;
				@return.Message = "删除章数据失败\r\n请点击“更多帮助”查找解决方法";
			}
			bool flag17 = code.Equals(UTCENUM.DES(CODECLA.E0x03000019));
			if (flag17)
			{
				@return.Code = code;
				@return.Message = "删除证数据失败\r\n请点击“更多帮助”查找解决方法";
			}
			bool flag18 = code.Equals(UTCENUM.DES(CODECLA.E0x03000020));
			if (flag18)
			{
				@return.Code = code;
				@return.Message = "该钥匙所属平台不存在\r\n请更换电子钥匙，或者联系服务QQ100000000进行处理";
			}
			bool flag19 = code.Equals(UTCENUM.DES(CODECLA.E0x03000021));
			if (flag19)
			{
				@return.Code = code;
				@return.Message = "无法使用的电子钥匙\r\n请确认电子钥匙来源是否正确";
			}
			bool flag20 = code.Equals(UTCENUM.DES(CODECLA.E0x03000022));
			if (flag20)
			{
				@return.Code = code;
				@return.Message = "钥匙被锁定\r\n请联系示例客服服务QQ100000000进行解锁";
			}
			bool flag21 = code.Equals(UTCENUM.DES(CODECLA.E0x03000023));
			if (flag21)
			{
				@return.Code = code;
				@return.Message = "签章数据解析失败\r\n请确认是否有管理员权限，或者更换一台电脑进行尝试";
			}
			bool flag22 = code.Equals(UTCENUM.DES(CODECLA.E0x03000024));
			if (flag22)
			{
				@return.Code = code;
				@return.Message = "钥匙没有有效的签章数据\r\n请更换其他钥匙或者联系服务QQ100000000进行写入签章数据";
			}
			bool flag23 = code.Equals(UTCENUM.DES(CODECLA.E0x03000025));
			if (flag23)
			{
				@return.Code = code;
				@return.Message = "指定的项目没有有效的签章数据，不能在该平台使用\r\n请联系服务QQ100000000进行处理";
			}
			bool flag24 = code.Equals(UTCENUM.DES(CODECLA.E0x03000026));
			if (flag24)
			{
				@return.Code = code;
				@return.Message = "获取钥匙数据出现异常\r\n电子钥匙驱动可能出现问题，请重新拔插电子钥匙重新确认";
			}
			bool flag25 = code.Equals(UTCENUM.DES(CODECLA.E0x03000027));
			if (flag25)
			{
				@return.Code = code;
				@return.Message = "电子钥匙登录异常\r\n无法获取到具体的错误信息，请联系服务QQ100000000进行处理";
			}
			bool flag26 = code.Equals(UTCENUM.DES(CODECLA.E0x03000028));
			if (flag26)
			{
				@return.Code = code;
				@return.Message = "更新签章属性配置数据失败\r\n需要检查日志";
			}
			bool flag27 = code.Equals(UTCENUM.DES(CODECLA.E0x03000029));
			if (flag27)
			{
				@return.Code = code;
				@return.Message = "对应的签章数据已经存在\r\n无法重复操作";
			}
			bool flag28 = code.Equals(UTCENUM.DES(CODECLA.E0x03000030));
			if (flag28)
			{
				@return.Code = code;
				@return.Message = "要写入的签章数据不符合标准\r\n签章数据异常，请检查后重新操作";
			}
			bool flag29 = code.Equals(UTCENUM.DES(CODECLA.E0x03000031));
			if (flag29)
			{
				@return.Code = code;
			}
			bool flag30 = code.Equals(UTCENUM.DES(CODECLA.E0x03000032));
			if (flag30)
			{
				@return.Code = code;
				@return.Message = "钥匙信息获取不完整\r\n请拔插钥匙后重新尝试";
			}
			bool flag31 = code.Equals(UTCENUM.DES(CODECLA.E0x03000033));
			if (flag31)
			{
				@return.Code = code;
				@return.Message = "钥匙硬件信息为空,无法获取到钥匙容器\r\n请联系管理员并检查钥匙驱动";
			}
			bool flag32 = code.Equals(UTCENUM.DES(CODECLA.E0x03000034));
			if (flag32)
			{
				@return.Code = code;
				@return.Message = "钥匙信息未获取到\r\n请拔插电子钥匙或重新安装驱动并重试";
			}
			bool flag33 = code.Equals(UTCENUM.DES(CODECLA.E0x03000035));
			if (flag33)
			{
				@return.Code = code;
				@return.Message = "钥匙信息为空\r\n电子钥匙当前不可用，请检查驱动";
			}
			bool flag34 = code.Equals(UTCENUM.DES(CODECLA.E0x03000036));
			if (flag34)
			{
				@return.Code = code;
				@return.Message = "容器中数据为空，没有查看到钥匙证书等信息\r\n请检查电子钥匙驱动是否安装成功";
			}
			bool flag35 = code.Equals(UTCENUM.DES(CODECLA.E0x03000037));
			if (flag35)
			{
				@return.Code = code;
				@return.Message = "没有获取到证书信息\r\n请确认钥匙中是否有证书";
			}
			bool flag36 = code.Equals(UTCENUM.DES(CODECLA.E0x03000038));
			if (flag36)
			{
				@return.Code = code;
				@return.Message = "找不到属性配置数据\r\n请新增";
			}
			bool flag37 = code.Equals(UTCENUM.DES(CODECLA.E0x03000039));
			if (flag37)
			{
				@return.Code = code;
				@return.Message = "配置属性的数据不正确\r\n确认是否有此数据";
			}
			bool flag38 = code.Equals(UTCENUM.DES(CODECLA.E0x03000040));
			if (flag38)
			{
				@return.Code = code;
				@return.Message = "签章数据结构不正确无法解析\r\n需要查看日志";
			}
			bool flag39 = code.Equals(UTCENUM.DES(CODECLA.E0x03000041));
			if (flag39)
			{
				@return.Code = code;
				@return.Message = "操作证书的时候，设置算法失败\r\n请检查电子钥匙驱动或者重新安装客户端";
			}
			bool flag40 = code.Equals(UTCENUM.DES(CODECLA.E0x03000042));
			if (flag40)
			{
				@return.Code = code;
				@return.Message = "没有读取到钥匙，CSP设置失败\r\n请检查电子钥匙驱动或者重新安装客户端";
			}
			bool flag41 = code.Equals(UTCENUM.DES(CODECLA.E0x03000043));
			if (flag41)
			{
				@return.Code = code;
				@return.Message = "导入证书失败\r\n请检查电子钥匙驱动或者重新安装客户端";
			}
			bool flag42 = code.Equals(UTCENUM.DES(CODECLA.E0x03000044));
			if (flag42)
			{
				@return.Code = code;
				@return.Message = "印章数据需要是json数组格式\r\n请检查参数是否正确";
			}
			bool flag43 = code.Equals(UTCENUM.DES(CODECLA.E0x03000045));
			if (flag43)
			{
				@return.Code = code;
				@return.Message = "导入印章数据不完整\r\n请联系管理员";
			}
			bool flag44 = code.Equals(UTCENUM.DES(CODECLA.E0x03000046));
			if (flag44)
			{
				@return.Code = code;
				@return.Message = "没有权限生成密钥对\r\n请联系管理员";
			}
			bool flag45 = code.Equals(UTCENUM.DES(CODECLA.E0x03000047));
			if (flag45)
			{
				@return.Code = code;
				@return.Message = "证书链不完整\r\n请联系管理员，确认证书是否正常";
			}
			bool flag46 = code.Equals(UTCENUM.DES(CODECLA.E0x03000048));
			if (flag46)
			{
				@return.Code = code;
				@return.Message = "证书容器获取失败\r\n请联系管理员";
			}
			bool flag47 = code.Equals(UTCENUM.DES(CODECLA.E0x03000049));
			if (flag47)
			{
				@return.Code = code;
				@return.Message = "证书库访问失败\r\n请联系管理员并检查电子钥匙驱动是否正常";
			}
			bool flag48 = code.Equals(UTCENUM.DES(CODECLA.E0x03000050));
			if (flag48)
			{
				@return.Code = code;
				@return.Message = "该钥匙不适用于当前平台\r\n请联系管理员进行写入正确的签章数据后可正常使用";
			}
			bool flag49 = code.Equals(UTCENUM.DES(CODECLA.E0x03000051));
			if (flag49)
			{
				@return.Code = code;
				@return.Message = "P10生成失败\r\n请检查电子钥匙驱动是否异常";
			}
			bool flag50 = code.Equals(UTCENUM.DES(CODECLA.E0x03000052));
			if (flag50)
			{
				@return.Code = code;
				@return.Message = "容器生成失败\r\n请联系管理员协助检查钥匙是否出现问题";
			}
			bool flag51 = code.Equals(UTCENUM.DES(CODECLA.E0x03000053));
			if (flag51)
			{
				@return.Code = code;
				@return.Message = "此证书已经存在钥匙中\r\n请更换DN";
			}
			bool flag52 = code.Equals(UTCENUM.DES(CODECLA.E0x03000054));
			if (flag52)
			{
				@return.Code = code;
				@return.Message = "PIN码太长或者太短\r\n请重新输入";
			}
			bool flag53 = code.Equals(UTCENUM.DES(CODECLA.E0x03000055));
			if (flag53)
			{
				@return.Code = code;
				@return.Message = "信息检查失败\r\n请检查网络";
			}
			bool flag54 = code.Equals(UTCENUM.DES(CODECLA.E0x03000056));
			if (flag54)
			{
				@return.Code = code;
				@return.Message = "配置选项异常\r\n请重新安装示例客户端";
			}
			bool flag55 = code.Equals(UTCENUM.DES(CODECLA.E0x03000057));
			if (flag55)
			{
				@return.Code = code;
				@return.Message = "时间格式不正确\r\n时间戳固定为秒，请检查";
			}
			bool flag56 = code.Equals(UTCENUM.DES(CODECLA.E0x03000058));
			if (flag56)
			{
				@return.Code = code;
				@return.Message = "签章数据有效期不正确\r\n请拔插电子钥匙后重新尝试";
			}
			// An unmatched code returns a Return with Code, Message and Result all null.
			return @return;
		}
	}
}
