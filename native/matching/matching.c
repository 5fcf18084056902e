/*
 * Matching library: the product's order-book replay. MatchingTool (005) calls it through
 * DllImport("Matching.dll"); Mono loads this file as libMatching.so.
 *
 * ProcessEvents takes records "type,board,sec,fields...;" in event order:
 *   1 order:    OrderNo,OrderTime,Status,Negdeal,MktLimit,BuySell,SplitFlag,ImmCancel,Price,Quantity,
 *               Hidden,Balance,Period,WithdrawTime[,ID]
 *   2 trade:    TradeNo,OrderNo,CPOrderNo,TradeTime,BuySell,Price,Quantity,TradeType[,ID,Period]
 *   3 withdraw: OrderNo,BuySell,Negdeal,Balance,WithdrawTime[,ID]
 * (the bracketed fields are sent by SecSpreadData only). A limit order that is neither negotiated
 * (Negdeal N) nor market (MktLimit M) nor immediate-cancel (ImmCancel N or W) rests in the book of
 * its security and board with its Quantity; a trade takes its Quantity off both orders; a
 * withdrawal removes the order. Only books registered with AddSecurity are kept.
 * GetAskList/GetBidList answer "OrderNo,Volume;..." best price first, then by arrival, in a
 * malloc'd string (the marshaller frees it), "" when the book is empty.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { long long no, volume, seq; double price; char side; } Order;

typedef struct {
	char *sec, *board;
	Order *orders;
	int n, cap;
	int *slots, nslots;  /* open addressing: order number -> index + 1 */
} Book;

static Book *books;
static int nbooks;
static long long arrival;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static char *trimmed(const char *s, size_t n)
{
	while (n && (*s == ' ' || *s == '\t'))
		s++, n--;
	while (n && (s[n - 1] == ' ' || s[n - 1] == '\t'))
		n--;
	return strndup(s, n);
}

static char *text(const char *s)
{
	return trimmed(s ? s : "", s ? strlen(s) : 0);
}

static Book *find_book(const char *sec, const char *board)
{
	for (int i = 0; i < nbooks; i++)
		if (!strcmp(books[i].sec, sec) && !strcmp(books[i].board, board))
			return &books[i];
	return NULL;
}

static void clear_book(Book *b)
{
	free(b->orders);
	free(b->slots);
	b->orders = NULL;
	b->slots = NULL;
	b->n = b->cap = b->nslots = 0;
}

static int *slot_of(Book *b, long long no)
{
	unsigned long long h = (unsigned long long)no * 0x9E3779B97F4A7C15ULL;
	for (int i = (int)(h % (unsigned)b->nslots);; i = (i + 1) % b->nslots)
		if (!b->slots[i] || b->orders[b->slots[i] - 1].no == no)
			return &b->slots[i];
}

static Order *find_order(Book *b, long long no)
{
	if (!b->nslots)
		return NULL;
	int *slot = slot_of(b, no);
	return *slot ? &b->orders[*slot - 1] : NULL;
}

static void add_order(Book *b, long long no, char side, double price, long long volume)
{
	Order *o = find_order(b, no);
	if (!o) {
		if (b->n == b->cap) {
			b->cap = b->cap ? b->cap * 2 : 64;
			b->orders = realloc(b->orders, b->cap * sizeof(Order));
		}
		if (2 * (b->n + 1) > b->nslots) {
			free(b->slots);
			b->nslots = b->cap * 2;
			b->slots = calloc(b->nslots, sizeof(int));
			for (int i = 0; i < b->n; i++)
				*slot_of(b, b->orders[i].no) = i + 1;
		}
		o = &b->orders[b->n++];
		o->no = no;
		*slot_of(b, no) = b->n;
	}
	o->side = side;
	o->price = price;
	o->volume = volume;
	o->seq = arrival++;
}

/* A decimal with '.', independent of the process locale. */
static double number(const char *s)
{
	double v = 0, scale = 1;
	int neg = *s == '-', frac = 0;
	for (s += neg; *s; s++) {
		if (*s == '.')
			frac = 1;
		else if (*s >= '0' && *s <= '9') {
			v = v * 10 + (*s - '0');
			if (frac)
				scale *= 10;
		} else
			break;
	}
	return (neg ? -v : v) / scale;
}

/* Applies one record split into fields; returns 1 when it is well formed and its book is registered. */
static int apply(char **f, int n)
{
	Book *b = n >= 3 ? find_book(f[2], f[1]) : NULL;
	Order *o;
	if (!b)
		return 0;
	if (!strcmp(f[0], "1") && n >= 3 + 14) {
		char side = f[8][0], negdeal = f[6][0], kind = f[7][0], imm = f[10][0];
		long long quantity = atoll(f[12]);
		if ((side == 'B' || side == 'S') && negdeal != 'N' && kind != 'M' && imm != 'N' && imm != 'W' && quantity > 0)
			add_order(b, atoll(f[3]), side, number(f[11]), quantity);
	} else if (!strcmp(f[0], "2") && n >= 3 + 8) {
		long long quantity = atoll(f[9]);
		for (int k = 4; k <= 5; k++)
			if (*f[k] && (o = find_order(b, atoll(f[k]))) && (o->volume -= quantity) < 0)
				o->volume = 0;
	} else if (!strcmp(f[0], "3") && n >= 3 + 5) {
		if ((o = find_order(b, atoll(f[3]))))
			o->volume = 0;
	} else
		return 0;
	return 1;
}

void Init(void)
{
	pthread_mutex_lock(&lock);
	arrival = 0;
	pthread_mutex_unlock(&lock);
}

void UnInit(void)
{
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nbooks; i++) {
		clear_book(&books[i]);
		free(books[i].sec);
		free(books[i].board);
	}
	free(books);
	books = NULL;
	nbooks = 0;
	pthread_mutex_unlock(&lock);
}

void AddSecurity(const char *secname, const char *secboard)
{
	char *sec = text(secname), *board = text(secboard);
	pthread_mutex_lock(&lock);
	if (find_book(sec, board)) {
		free(sec);
		free(board);
	} else {
		books = realloc(books, (nbooks + 1) * sizeof(Book));
		memset(&books[nbooks], 0, sizeof(Book));
		books[nbooks].sec = sec;
		books[nbooks++].board = board;
	}
	pthread_mutex_unlock(&lock);
}

/* Empties the book of that board, or with board "" every book of the security; they stay registered. */
void ClearSecurity(const char *secname, const char *secboard)
{
	char *sec = text(secname), *board = text(secboard);
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nbooks; i++)
		if (!strcmp(books[i].sec, sec) && (!*board || !strcmp(books[i].board, board)))
			clear_book(&books[i]);
	pthread_mutex_unlock(&lock);
	free(sec);
	free(board);
}

/* Returns the number of records applied to a registered book. */
int ProcessEvents(const char *data)
{
	int applied = 0;
	pthread_mutex_lock(&lock);
	for (const char *rec = data; rec && *rec;) {
		const char *end = strchr(rec, ';');
		size_t len = end ? (size_t)(end - rec) : strlen(rec);
		char *f[20];
		int n = 0;
		for (const char *p = rec; n < 20;) {
			const char *comma = memchr(p, ',', rec + len - p);
			f[n++] = trimmed(p, (comma ? comma : rec + len) - p);
			if (!comma)
				break;
			p = comma + 1;
		}
		applied += apply(f, n);
		while (n)
			free(f[--n]);
		rec = end ? end + 1 : rec + len;
	}
	pthread_mutex_unlock(&lock);
	return applied;
}

static const char *sort_side;

static int by_priority(const void *a, const void *b)
{
	const Order *x = a, *y = b;
	if (x->price != y->price)
		return (x->price < y->price) == (*sort_side == 'S') ? -1 : 1;
	return x->seq < y->seq ? -1 : x->seq > y->seq;
}

static char *list_side(const char *secname, const char *secboard, const char *side)
{
	char *sec = text(secname), *board = text(secboard);
	pthread_mutex_lock(&lock);
	Book *b = find_book(sec, board);
	int n = 0;
	Order *resting = malloc(((b ? b->n : 0) + 1) * sizeof(Order));
	for (int i = 0; b && i < b->n; i++)
		if (b->orders[i].side == *side && b->orders[i].volume > 0)
			resting[n++] = b->orders[i];
	sort_side = side;
	qsort(resting, n, sizeof(Order), by_priority);
	pthread_mutex_unlock(&lock);
	char *out = malloc(n * 44 + 1), *p = out;
	*p = 0;
	for (int i = 0; i < n; i++)
		p += sprintf(p, "%lld,%lld;", resting[i].no, resting[i].volume);
	free(resting);
	free(sec);
	free(board);
	return out;
}

char *GetAskList(const char *secname, const char *secboard)
{
	return list_side(secname, secboard, "S");
}

char *GetBidList(const char *secname, const char *secboard)
{
	return list_side(secname, secboard, "B");
}
