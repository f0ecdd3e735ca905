/*
 * Contract that the POST, mail and SOAP transports below implement.
 */
using System;

namespace telberix
{
	/// <summary>
	/// 通讯接口：各方法返回0表示成功
	/// </summary>
	public interface CommInterface
	{
		int InitComm();
		int SendData();
		int ReceiveData();
		int ClearComm();
		String Get_strRspCount();
	}
}
