using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
	/// <summary>
	/// Работает с клиентской частью запросов
	/// </summary>
	public interface IClientQueryRule
	{
		/// <summary>
		/// Проверяет подходит ли правило к запросу
		/// </summary>
		/// <param name="query">запрос</param>
		/// <returns>true, если правило подходит к запросу; false в противном случае</returns>
		bool IsApplyRule(MasterQuery query);

		/// <summary>
		/// Проверяет, есть ли в запросе обрабатываемые этим правилом секции; и преобразует
		/// их, добавляя к объекту запроса необходимые для выполнения своей задачи секции,
		/// если необходимо.
		/// </summary>
		/// <param name="query">Формируемый запрос на сервер</param>
		/// <param name="logs">Сообщения с отчетом о процессе выполнения преобразования запроса</param>
		/// <returns>true, если объект запроса был изменен при проверке; false в противном случае</returns>
		bool ApplyRule(MasterQuery query, List<string> logs);
	}
}
